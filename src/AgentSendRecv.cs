/*
 * Reads one manual's authorization rows from the local database and posts them as XML to the
 * configured web service address. Each send builds a new UpdateDao, whose constructor opens and
 * closes the connection, so an unreachable database throws before anything is posted.
 */
using System;
using System.Data;
using System.Net;
using System.Text;
using com.obvolor.qpauth.dao;

namespace com.obvolor.qpauth.bll
{
	/// <summary>
	/// 把手册的授权信息生成XML报文发送到WebService；被拒收或无法连接时抛出异常
	/// </summary>
	public class AgentSendRecv
	{
		/// <summary>
		/// 发送手册的授权操作员卡（OperIcInfo）
		/// </summary>
		public void SendMessage(string copEmsNo)
		{
			UpdateDao updateDao = new UpdateDao(GlbVarible.dbConnstr);
			Post(updateDao.QryForOperIcInfo(copEmsNo));
		}

		/// <summary>
		/// 发送手册的删除授权操作员卡（OperDelIcInfo）
		/// </summary>
		public void SendDelMessage(string copEmsNo)
		{
			UpdateDao updateDao = new UpdateDao(GlbVarible.dbConnstr);
			Post(updateDao.QryForOperDelIcInfo(copEmsNo));
		}

		private void Post(DataSet ds)
		{
			// The DataSet name becomes the XML root element, and GetXml writes each row as a child
			// element named after its table, with one element per column.
			ds.DataSetName = "AgentMessage";
			using (WebClient client = new WebClient())
			{
				client.Encoding = Encoding.UTF8;
				client.Headers[HttpRequestHeader.ContentType] = "text/xml; charset=utf-8";
				// UploadString throws a WebException on a refused connection or an error status,
				// and the exception goes on to the caller.
				client.UploadString(GlbVarible.strWebServiceUrl, "POST", ds.GetXml());
			}
		}
	}
}
