// Stand-in for XML-RPC.NET (CookComputing.XmlRpc), which no package registry serves here: a small
// working XML-RPC client with only the members that Welveno calls, plus XmlRpcSerializer, which the
// fax-service stand-in (stubs/FaxService) shares to read calls and write replies.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text;
using System.Xml;

namespace CookComputing.XmlRpc
{
	/// <summary>
	/// An XML-RPC struct: member names to values.
	/// </summary>
	public class XmlRpcStruct : Hashtable
	{
	}

	public interface IXmlRpcProxy
	{
		string Url { get; set; }

		WebHeaderCollection Headers { get; }
	}

	[AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class)]
	public class XmlRpcUrlAttribute : Attribute
	{
		private string uri;

		public XmlRpcUrlAttribute(string uri)
		{
			this.uri = uri;
		}

		public string Uri
		{
			get { return uri; }
		}
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class XmlRpcMethodAttribute : Attribute
	{
		private string method;

		public XmlRpcMethodAttribute(string method)
		{
			this.method = method;
		}

		public string Method
		{
			get { return method; }
		}
	}

	public class XmlRpcProxyGen
	{
		/// <summary>
		/// Returns an object implementing the interface: each call of a method carrying an
		/// XmlRpcMethodAttribute is posted to Url as a methodCall.
		/// </summary>
		public static object Create(Type itf)
		{
			return new XmlRpcClientProxy(itf).GetTransparentProxy();
		}
	}

	internal class XmlRpcClientProxy : RealProxy
	{
		private string url;
		private WebHeaderCollection headers = new WebHeaderCollection();

		public XmlRpcClientProxy(Type itf) : base(itf)
		{
			XmlRpcUrlAttribute urlAttribute = (XmlRpcUrlAttribute)Attribute.GetCustomAttribute(itf, typeof(XmlRpcUrlAttribute));
			if (urlAttribute != null)
				url = urlAttribute.Uri;
		}

		public override IMessage Invoke(IMessage msg)
		{
			IMethodCallMessage call = (IMethodCallMessage)msg;
			try
			{
				switch (call.MethodName)
				{
					case "get_Url":
						return new ReturnMessage(url, null, 0, call.LogicalCallContext, call);
					case "set_Url":
						url = (string)call.Args[0];
						return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
					case "get_Headers":
						return new ReturnMessage(headers, null, 0, call.LogicalCallContext, call);
				}
				XmlRpcMethodAttribute method = (XmlRpcMethodAttribute)Attribute.GetCustomAttribute(call.MethodBase, typeof(XmlRpcMethodAttribute));
				object result = post(method.Method, call.Args);
				Type returnType = ((MethodInfo)call.MethodBase).ReturnType;
				return new ReturnMessage(XmlRpcSerializer.ToType(result, returnType), null, 0, call.LogicalCallContext, call);
			}
			catch (Exception e)
			{
				return new ReturnMessage(e, call);
			}
		}

		private object post(string methodName, object[] args)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.Method = "POST";
			request.ContentType = "text/xml";
			foreach (string name in headers.AllKeys)
				request.Headers[name] = headers[name];

			byte[] body = Encoding.UTF8.GetBytes(XmlRpcSerializer.SerializeRequest(methodName, args));
			request.ContentLength = body.Length;
			using (Stream stream = request.GetRequestStream())
				stream.Write(body, 0, body.Length);

			using (WebResponse response = request.GetResponse())
			using (Stream stream = response.GetResponseStream())
				return XmlRpcSerializer.DeserializeResponse(stream);
		}
	}

	/// <summary>
	/// Writes and reads XML-RPC documents. Values: int as i4, bool as boolean, string, float and
	/// double as double, a Hashtable as struct, an array as array.
	/// </summary>
	public class XmlRpcSerializer
	{
		public static string SerializeRequest(string methodName, object[] args)
		{
			StringBuilder xml = new StringBuilder("<?xml version=\"1.0\"?><methodCall><methodName>");
			xml.Append(escape(methodName)).Append("</methodName><params>");
			foreach (object arg in args)
			{
				xml.Append("<param>");
				writeValue(xml, arg);
				xml.Append("</param>");
			}
			return xml.Append("</params></methodCall>").ToString();
		}

		public static string SerializeResponse(object value)
		{
			StringBuilder xml = new StringBuilder("<?xml version=\"1.0\"?><methodResponse><params><param>");
			writeValue(xml, value);
			return xml.Append("</param></params></methodResponse>").ToString();
		}

		public static string SerializeFault(int code, string message)
		{
			XmlRpcStruct fault = new XmlRpcStruct();
			fault.Add("faultCode", code);
			fault.Add("faultString", message);
			StringBuilder xml = new StringBuilder("<?xml version=\"1.0\"?><methodResponse><fault>");
			writeValue(xml, fault);
			return xml.Append("</fault></methodResponse>").ToString();
		}

		/// <summary>
		/// Reads a methodCall, giving its method name and its parameters.
		/// </summary>
		public static object[] DeserializeRequest(Stream stream, out string methodName)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(stream);
			methodName = doc.SelectSingleNode("/methodCall/methodName").InnerText.Trim();
			XmlNodeList values = doc.SelectNodes("/methodCall/params/param/value");
			object[] args = new object[values.Count];
			for (int i = 0; i < args.Length; i++)
				args[i] = readValue((XmlElement)values[i]);
			return args;
		}

		/// <summary>
		/// Reads a methodResponse; a fault throws an exception carrying its faultString.
		/// </summary>
		public static object DeserializeResponse(Stream stream)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(stream);
			XmlElement fault = (XmlElement)doc.SelectSingleNode("/methodResponse/fault/value");
			if (fault != null)
			{
				XmlRpcStruct faultStruct = (XmlRpcStruct)readValue(fault);
				// A fault comes back here as a plain Exception, where XML-RPC.NET throws
				// XmlRpcFaultException with FaultCode and FaultString properties, so a catch
				// written for that type never matches in this stub.
				throw new Exception("Server returned a fault exception: [" + faultStruct["faultCode"] + "] " + faultStruct["faultString"]);
			}
			return readValue((XmlElement)doc.SelectSingleNode("/methodResponse/params/param/value"));
		}

		/// <summary>
		/// Fits a read value to a declared type: an array is copied into an array of the declared
		/// element type.
		/// </summary>
		public static object ToType(object value, Type type)
		{
			// Only arrays are converted here. XML-RPC.NET also maps a struct onto a declared class
			// or struct type by member names, which this stub leaves as an XmlRpcStruct.
			Array array = value as Array;
			if (array == null || !type.IsArray || type.IsInstanceOfType(value))
				return value;
			Array typed = Array.CreateInstance(type.GetElementType(), array.Length);
			Array.Copy(array, typed, array.Length);
			return typed;
		}

		private static void writeValue(StringBuilder xml, object value)
		{
			xml.Append("<value>");
			if (value is int)
				xml.Append("<i4>").Append(((int)value).ToString(CultureInfo.InvariantCulture)).Append("</i4>");
			else if (value is bool)
				xml.Append("<boolean>").Append((bool)value ? "1" : "0").Append("</boolean>");
			else if (value is string)
				xml.Append("<string>").Append(escape((string)value)).Append("</string>");
			else if (value is double || value is float)
				xml.Append("<double>").Append(Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture)).Append("</double>");
			else if (value is Hashtable)
			{
				xml.Append("<struct>");
				foreach (DictionaryEntry member in (Hashtable)value)
				{
					xml.Append("<member><name>").Append(escape((string)member.Key)).Append("</name>");
					writeValue(xml, member.Value);
					xml.Append("</member>");
				}
				xml.Append("</struct>");
			}
			else if (value is Array)
			{
				xml.Append("<array><data>");
				foreach (object item in (Array)value)
					writeValue(xml, item);
				xml.Append("</data></array>");
			}
			else
				throw new ArgumentException("Cannot send a value of type " + value.GetType() + " by XML-RPC");
			xml.Append("</value>");
		}

		private static object readValue(XmlElement valueNode)
		{
			XmlElement typed = null;
			foreach (XmlNode child in valueNode.ChildNodes)
				if (child is XmlElement)
					typed = (XmlElement)child;
			if (typed == null)
				return valueNode.InnerText;

			switch (typed.Name)
			{
				case "i4":
				case "int":
					return int.Parse(typed.InnerText.Trim(), CultureInfo.InvariantCulture);
				case "boolean":
					return typed.InnerText.Trim() == "1";
				case "string":
					return typed.InnerText;
				case "double":
					return double.Parse(typed.InnerText.Trim(), CultureInfo.InvariantCulture);
				case "struct":
					XmlRpcStruct result = new XmlRpcStruct();
					foreach (XmlElement member in typed.SelectNodes("member"))
						result[member.SelectSingleNode("name").InnerText] = readValue((XmlElement)member.SelectSingleNode("value"));
					return result;
				case "array":
					XmlNodeList values = typed.SelectNodes("data/value");
					object[] items = new object[values.Count];
					for (int i = 0; i < items.Length; i++)
						items[i] = readValue((XmlElement)values[i]);
					return sameTypeArray(items);
				default:
					// dateTime.iso8601 and base64 values throw FormatException in this stub,
					// whereas XML-RPC.NET reads them as DateTime and byte[].
					throw new FormatException("Unsupported XML-RPC value type " + typed.Name);
			}
		}

		/// <summary>
		/// An array whose items all share one type comes back as an array of that type.
		/// </summary>
		private static object sameTypeArray(object[] items)
		{
			if (items.Length == 0)
				return items;
			Type type = items[0].GetType();
			foreach (object item in items)
				if (item.GetType() != type)
					return items;
			return ToType(items, type.MakeArrayType());
		}

		private static string escape(string text)
		{
			return System.Security.SecurityElement.Escape(text);
		}
	}
}
