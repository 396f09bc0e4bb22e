// Prints the count of point records of a card and bill: PointRecordProbe <cardNumber> <saleNo>
class Program
{
    static void Main(string[] args)
    {
        System.Console.WriteLine(new ZenriVel.WebCardApiCymeDor2o().MemberPointRecord(args[0], "", "", args[1]));
    }
}
