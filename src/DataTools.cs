using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace AspConversion {
	/// <summary>
	/// Data access for the pages: runs a command against a data source named in web.config.
	/// </summary>
	public class DataTools {

		/// <summary>
		/// Each data source is a connection string of the same name in web.config.
		/// </summary>
		public enum DataSources {
			SydaNor
		}

		/// <summary>
		/// Runs the command on the data source's connection and returns its results. Failures
		/// reach the caller.
		/// </summary>
		public DataSet GetDataSet(SqlCommand command, DataSources dataSource) {
			DataSet dataSet = new DataSet();
			using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings[dataSource.ToString()].ConnectionString)) {
				command.Connection = connection;
				SqlDataAdapter adapter = new SqlDataAdapter(command);
				adapter.Fill(dataSet);
			}
			return dataSet;
		}
	}
}
