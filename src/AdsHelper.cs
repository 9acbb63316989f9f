/*
 * Runs one SQL text or procedure, with the given parameters, on a fresh Advantage connection and
 * returns the filled DataSet; the connection closes when the method returns.
 */
using System.Data;
using Advantage.Data.Provider;

namespace BI{
	public class AdsHelper
	{
		public static DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText, params AdsParameter[] commandParameters) {
			using (AdsConnection connection = new AdsConnection(connectionString)) {
				connection.Open();
				AdsCommand command = new AdsCommand(commandText, connection);
				command.CommandType = commandType;
				command.Parameters.AddRange(commandParameters);
				DataSet ds = new DataSet();
				new AdsDataAdapter(command).Fill(ds);
				return ds;
			}
		}
	}
}
