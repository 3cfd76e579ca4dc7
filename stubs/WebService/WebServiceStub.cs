// Stand-in for the web service that receives the authorization messages (a server outside this
// project). Its settings are its two arguments: the address it listens at on this machine and the
// folder it keeps messages in. It accepts a posted XML message with at least one record, keeps it
// as a file and answers with the number of records it took; anything else gets 400.
// Usage: WebServiceStub.exe http://localhost:8091/qpauth/ messages
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace com.obvolor.qpauth.webservice
{
	public class WebServiceStub
	{
		private HttpListener m_listener = new HttpListener();
		private string m_strFolder;
		private int m_iCount = 0;

		public WebServiceStub(string prefix, string folder)
		{
			m_listener.Prefixes.Add(prefix);
			m_strFolder = folder;
			Directory.CreateDirectory(folder);
		}

		static void Main(string[] args)
		{
			WebServiceStub stub = new WebServiceStub(args[0], args[1]);
			stub.Start();
			Console.WriteLine("Listening at " + args[0] + ", keeping messages in " + args[1]);
			Thread.Sleep(Timeout.Infinite);
		}

		public void Start()
		{
			m_listener.Start();
			Thread thread = new Thread(Listen);
			thread.IsBackground = true;
			thread.Start();
		}

		public void Stop()
		{
			m_listener.Close();
		}

		private void Listen()
		{
			while (m_listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = m_listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				Answer(context);
			}
		}

		private void Answer(HttpListenerContext context)
		{
			string strAnswer;
			string strBody = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(strBody);
				int iRecords = doc.DocumentElement.ChildNodes.Count;
				if (iRecords == 0)
					throw new XmlException("the message holds no record");
				m_iCount++;
				string strName = DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_" + m_iCount + ".xml";
				File.WriteAllText(Path.Combine(m_strFolder, strName), strBody, Encoding.UTF8);
				strAnswer = iRecords.ToString();
			}
			catch (XmlException e)
			{
				context.Response.StatusCode = 400;
				strAnswer = e.Message;
			}
			byte[] answer = Encoding.UTF8.GetBytes(strAnswer);
			context.Response.OutputStream.Write(answer, 0, answer.Length);
			context.Response.Close();
		}
	}
}
