// Stand-ins for the two servers the service talks to and that can't be had here: the member
// platform (PlatformStub, HTTP) and SQL Server (SqlServerStub, TDS). Both listen on 127.0.0.1 at
// the ports that the service's Web.config names, so that file is the one place they are set.
using System.Text.RegularExpressions;
using System.Xml.Linq;

var config = XDocument.Load(args.Length > 0 ? args[0] : "src/Web.config");
string Setting(string key) => config.Descendants("add").First(e => (string)e.Attribute("key") == key).Attribute("value").Value;
string connection = config.Descendants("connectionStrings").Elements("add").First().Attribute("connectionString").Value;
string dataDir = AppContext.BaseDirectory + "../";

var platformUrl = new Uri(Setting("YP_Url"));
int sqlPort = int.Parse(Regex.Match(connection, @"Data Source=[^,;]+,(\d+)").Groups[1].Value);

new SqlServerStub(dataDir + "sqlserver-data.json").Start(sqlPort);
new PlatformStub(dataDir + "platform-data.json", Setting("YP_Erp")).Start(platformUrl.Port);
Console.WriteLine($"stand-ins: member platform on 127.0.0.1:{platformUrl.Port}, SQL Server on 127.0.0.1:{sqlPort}");
Thread.Sleep(Timeout.Infinite);
