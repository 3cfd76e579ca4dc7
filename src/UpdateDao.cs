/*
 * Reads and writes the local PostgreSQL tables for manuals, cards and authorization rows through
 * one connection that stays closed between calls. Queries go through Fill, which lets the data
 * adapter open and close the connection. Update opens the connection itself and closes it in
 * finally.
 */
using System;
using System.Data;
using Npgsql;

namespace com.obvolor.qpauth.dao
{
	/// <summary>
	/// 本地数据库访问
	/// </summary>
	public class UpdateDao
	{
		private NpgsqlConnection m_conn;

		/// <summary>
		/// 打开数据库连接，数据库不可用时抛出异常
		/// </summary>
		public UpdateDao(string connStr)
		{
			// Opening and closing straight away only proves that the connection string works. A
			// bad string or a server that is down throws here, before any query.
			m_conn = new NpgsqlConnection(connStr);
			m_conn.Open();
			m_conn.Close();
		}

		/// <summary>
		/// 企业手册信息，填入ds.Tables[0]
		/// </summary>
		public void QryForCorpIcInfo(DataSet ds)
		{
			Fill(ds, "CorpIcInfo", "select * from CorpIcInfo order by cop_ems_no", null);
		}

		public DataSet QryForOperIcInfo()
		{
			return QryForOperIcInfo("");
		}

		/// <summary>
		/// 手册已授权的操作员卡，copEmsNo为空时取全部
		/// </summary>
		public DataSet QryForOperIcInfo(string copEmsNo)
		{
			return QryByCopEmsNo("OperIcInfo", copEmsNo);
		}

		public DataSet QryForOperDelIcInfo()
		{
			return QryForOperDelIcInfo("");
		}

		/// <summary>
		/// 手册已删除授权的操作员卡，copEmsNo为空时取全部
		/// </summary>
		public DataSet QryForOperDelIcInfo(string copEmsNo)
		{
			return QryByCopEmsNo("OperDelIcInfo", copEmsNo);
		}

		/// <summary>
		/// 企业的操作员卡
		/// </summary>
		public DataSet QryForIcCardInfo()
		{
			DataSet ds = new DataSet();
			Fill(ds, "IcCardInfo", "select card_code from IcCardInfo order by card_code", null);
			return ds;
		}

		/// <summary>
		/// 执行一组SQL语句，bTrans为真时在一个事务中执行
		/// </summary>
		public void Update(string[] sqls, bool bTrans)
		{
			m_conn.Open();
			NpgsqlTransaction trans = bTrans ? m_conn.BeginTransaction() : null;
			try
			{
				foreach (string sql in sqls)
				{
					using (NpgsqlCommand cmd = new NpgsqlCommand(sql, m_conn, trans))
					{
						cmd.ExecuteNonQuery();
					}
				}
				if (trans != null)
					trans.Commit();
			}
			catch
			{
				if (trans != null)
					trans.Rollback();
				throw;
			}
			finally
			{
				m_conn.Close();
			}
		}

		private DataSet QryByCopEmsNo(string strTable, string copEmsNo)
		{
			DataSet ds = new DataSet();
			// The table name is joined into the SQL text, and the manual number is a parameter
			// used in both conditions: an empty number satisfies the first condition for every
			// row, while "TEST-A" keeps only TEST-A's rows.
			Fill(ds, strTable, "select * from " + strTable + " where @cop_ems_no = '' or cop_ems_no = @cop_ems_no", copEmsNo);
			return ds;
		}

		private void Fill(DataSet ds, string strTable, string sql, string copEmsNo)
		{
			using (NpgsqlCommand cmd = new NpgsqlCommand(sql, m_conn))
			{
				// A null number means the SQL has no placeholder, as in the CorpIcInfo and
				// IcCardInfo queries.
				if (copEmsNo != null)
					cmd.Parameters.AddWithValue("cop_ems_no", copEmsNo);
				// The adapter opens the closed connection for the fill and closes it again. Rows
				// go into a table named strTable, and that name becomes the element name in the
				// XML that AgentSendRecv posts.
				new NpgsqlDataAdapter(cmd).Fill(ds, strTable);
			}
		}
	}
}
