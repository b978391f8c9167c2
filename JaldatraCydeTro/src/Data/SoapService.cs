/*
 * Every public method only lists its arguments as name/value pairs for Call. Call builds the
 * envelope, posts it and returns the text of the reply's single Result element. No state is shared
 * between calls: each one opens its own HttpWebRequest, and the calling thread blocks until the
 * whole reply has been read.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Jaldatra.CydeTro.Utils;

namespace Jaldatra.CydeTro.Data
{
    /// <summary>
    /// SOAP 1.1 client of the web service at StaticKeys.SERVICE_URL. Each operation sends its
    /// parameters by name and returns the text of the response's "...Result" element.
    /// </summary>
    public class SoapService : ISoapService
    {
        /// <summary>
        /// The same namespace names the body elements and starts the SOAPAction value, so changing
        /// it changes both.
        /// </summary>
        const string Namespace = "http://tempuri.org/";
        const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
        const string XsiNamespace = "http://www.w3.org/2001/XMLSchema-instance";

        public string ReportIssueAndRegisterUser(int? ReporterID, string Name, string Email, string Password, string PhoneNumber, int? AccountID, string Subject, string Message, string FileName, Byte[] File, string FileType, int FileLength, decimal? Latitude, decimal? Longitude, int? CategoryID, int? ImageRotation, string Device, int? TypeID, decimal Quantity)
        {
            // The names must match the service's parameter names exactly; Call writes them as
            // child elements in the order given here.
            return Call("ReportIssueAndRegisterUser", "ReporterID", ReporterID, "Name", Name, "Email", Email, "Password", Password,
                        "PhoneNumber", PhoneNumber, "AccountID", AccountID, "Subject", Subject, "Message", Message, "FileName", FileName,
                        "File", File, "FileType", FileType, "FileLength", FileLength, "Latitude", Latitude, "Longitude", Longitude,
                        "CategoryID", CategoryID, "ImageRotation", ImageRotation, "Device", Device, "TypeID", TypeID, "Quantity", Quantity);
        }

        public string GetTypesAndSubTypes(int? AccountID)
        {
            return Call("GetTypesAndSubTypes", "AccountID", AccountID);
        }

        public string GetMyIssues(int ReporterID, int? AccountID, int? TypeID)
        {
            return Call("GetMyIssues", "ReporterID", ReporterID, "AccountID", AccountID, "TypeID", TypeID);
        }

        public string DeleteIssue(int ReporterID, int? AccountID, int IssueID)
        {
            return Call("DeleteIssue", "ReporterID", ReporterID, "AccountID", AccountID, "IssueID", IssueID);
        }

        public string GetNonDeliveredIssues(int ReporterID, int? AccountID, int? TypeID)
        {
            return Call("GetNonDeliveredIssues", "ReporterID", ReporterID, "AccountID", AccountID, "TypeID", TypeID);
        }

        public string ListDeliveryPoints()
        {
            return Call("ListDeliveryPoints");
        }

        public string ListDeliveryPoint(string qrCode)
        {
            return Call("ListDeliveryPoint", "qrCode", qrCode);
        }

        public string SetDelivered(int issueID, decimal quantity, string qrCode)
        {
            return Call("SetDelivered", "issueID", issueID, "quantity", quantity, "qrCode", qrCode);
        }

        // parameters: name, value, name, value...
        static string Call(string operation, params object[] parameters)
        {
            var body = new XElement(XName.Get(operation, Namespace));
            // Parameters must come in pairs: an odd count makes parameters[i + 1] throw
            // IndexOutOfRangeException, and a name that is not a string fails the cast below.
            for (int i = 0; i < parameters.Length; i += 2)
            {
                var parameter = new XElement(XName.Get((string)parameters[i], Namespace));
                object value = parameters[i + 1];
                // A null, such as AccountID passed as null, becomes <AccountID xsi:nil="true"/>,
                // unlike an empty string, which gives an empty element. Byte arrays go as base64,
                // and other values go through the invariant culture, so a decimal 2.5 is sent as
                // 2.5 whatever the phone's culture.
                if (value == null)
                    parameter.Add(new XAttribute(XName.Get("nil", XsiNamespace), "true"));
                else if (value is byte[] bytes)
                    parameter.Value = Convert.ToBase64String(bytes);
                else
                    parameter.Value = Convert.ToString(value, CultureInfo.InvariantCulture);
                body.Add(parameter);
            }
            // The soap and xsi prefixes are declared once on Envelope, so Body and each nil
            // attribute are written with those prefixes.
            var envelope = new XDocument(new XElement(XName.Get("Envelope", SoapNamespace),
                new XAttribute(XNamespace.Xmlns + "soap", SoapNamespace),
                new XAttribute(XNamespace.Xmlns + "xsi", XsiNamespace),
                new XElement(XName.Get("Body", SoapNamespace), body)));

            var request = (HttpWebRequest)WebRequest.Create(StaticKeys.SERVICE_URL);
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            request.Headers["SOAPAction"] = "\"" + Namespace + operation + "\"";
            // UTF8Encoding(false) writes no byte order mark ahead of the XML, and
            // DisableFormatting sends it without indentation.
            byte[] content = new UTF8Encoding(false).GetBytes(envelope.ToString(SaveOptions.DisableFormatting));
            using (var stream = request.GetRequestStream())
            {
                stream.Write(content, 0, content.Length);
            }
            // An HTTP error status, such as a SOAP fault sent with 500, makes GetResponse throw a
            // WebException instead of returning.
            using (var response = request.GetResponse())
            using (var stream = response.GetResponseStream())
            {
                var reply = XDocument.Load(stream);
                // Single throws when the reply has no Result element or more than one; the string
                // returned is that element's whole text, which may be empty.
                return reply.Descendants(XName.Get(operation + "Result", Namespace)).Single().Value;
            }
        }
    }
}
