/*
 * Turns a text response holding one well-information XML document into a WellObject. Anything
 * before the first "<" is dropped, and the rest is parsed with DTDs ignored and no resolver. Seven
 * values are then read by fixed XPath paths, and getNodeValue turns a missing node or a failed
 * lookup into "". Properties not read here keep the empty strings set by the WellObject
 * constructor.
 */
using System;
using System.IO;
using System.Xml.XPath;
using System.Xml;
using Server.Well;

namespace Server.Well
{
	public class WellInfo
	{
		public static WellObject parseSingleWellXml(string WellXml) 
		{
			WellObject well = new WellObject();
			// With no "<" in the input, IndexOf gives -1 and Substring throws
			// ArgumentOutOfRangeException.
			int BeginningIndexOfOpenTag = WellXml.IndexOf('<');
			string strippedWellXml = WellXml.Substring(BeginningIndexOfOpenTag, WellXml.Length - BeginningIndexOfOpenTag );
			using( StringReader sr = new StringReader(strippedWellXml ) )
			{
				XmlReaderSettings settings = new XmlReaderSettings();
				settings.DtdProcessing = DtdProcessing.Ignore;
				settings.XmlResolver = null;
				// DtdProcessing.Ignore skips any DOCTYPE instead of throwing, and a null
				// XmlResolver means no external resources are loaded.
				XPathDocument doc = new XPathDocument(XmlReader.Create(sr, settings));
				XPathNavigator nav = doc.CreateNavigator();		

				well.Contractor = getNodeValue(nav, "/well-information/well/contractor");
				well.Operator = getNodeValue(nav, "/well-information/well/operator");
				well.RigNumber = getNodeValue(nav, "/well-information/well/rignamenum");
				well.Confirmed = getNodeValue(nav, "/well-information/well/confirmed");
				well.Waterdepth = getNodeValue(nav, "/well-information/well/waterdepth");
				well.Syncstatus = getNodeValue(nav, "/well-information/well/syncstatus");
				well.Starttime = getNodeValue(nav, "/well-information/well/starttime");
			}
			
			return well;
		}

		/// <summary>
		/// Returns the first matching node's text, or "" when nothing matches or the XPath fails
		/// with either exception type caught here. A missing well element and an empty one
		/// therefore both yield "".
		/// </summary>
		private static string getNodeValue(XPathNavigator nav, string XPath)
		{
			string NodeValue;
			try
			{
				XPathNavigator nod = nav.SelectSingleNode(XPath);
				NodeValue = nod != null ? nod.Value : "";
			}
			catch(XPathException)
			{
				NodeValue = "";
			}
			catch(System.ArgumentException)
			{
				NodeValue = "";
			}
			return NodeValue;
		}
	}
}
