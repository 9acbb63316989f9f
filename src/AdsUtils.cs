/*
 * Builds an Advantage connection string from the config's path, user name, password and server
 * type.
 */
namespace BI{
	public class AdsUtils
	{
		public static string GetADSConnectionString(AdsConnectionConfig connection) {
			return "Data Source=" + connection.CompanyPath + ";User ID=" + connection.UserName + ";Password=" + connection.Password + ";ServerType=" + connection.ServerType;
		}
	}
}
