// Stand-in for Advantage.Data.Provider, the Advantage Database Server client: the server cannot
// be had, so the SQL is handed on to SQLite through Mono.Data.Sqlite. Data Source names the SQLite
// database file; User ID, Password and ServerType are read and not used.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace Advantage.Data.Provider {
	public class AdsConnection : IDisposable {
		internal SqliteConnection connection;
		public AdsConnection(string connectionString) {
			DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
			builder.ConnectionString = connectionString;
			connection = new SqliteConnection("Data Source=" + builder["Data Source"]);
		}
		public void Open() {
			connection.Open();
		}
		public void Dispose() {
			connection.Dispose();
		}
	}
	public class AdsParameter {
		public string ParameterName;
		public object Value;
		public AdsParameter(string parameterName, object value) {
			ParameterName = parameterName;
			Value = value;
		}
	}
	public class AdsCommand {
		public string CommandText;
		public CommandType CommandType = CommandType.Text;
		public AdsConnection Connection;
		public List<AdsParameter> Parameters = new List<AdsParameter>();
		public AdsCommand(string commandText, AdsConnection connection) {
			CommandText = commandText;
			Connection = connection;
		}
	}
	public class AdsDataAdapter {
		AdsCommand command;
		public AdsDataAdapter(AdsCommand selectCommand) {
			command = selectCommand;
		}
		public int Fill(DataSet dataSet) {
			using (SqliteCommand sqliteCommand = new SqliteCommand(command.CommandText, command.Connection.connection)) {
				sqliteCommand.CommandType = command.CommandType;
				// ADS names parameters :name in the SQL and name in AdsParameter.
				foreach (AdsParameter parameter in command.Parameters)
					sqliteCommand.Parameters.AddWithValue(":" + parameter.ParameterName.TrimStart(':'), parameter.Value);
				return new SqliteDataAdapter(sqliteCommand).Fill(dataSet);
			}
		}
	}
}
