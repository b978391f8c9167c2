/*
 * Wraps an ISoapService handed in at construction and forwards each call to it unchanged,
 * returning the service's string reply as is. No method here checks, caches or transforms its
 * arguments. Null, empty or failing input therefore behaves however the injected service handles
 * it, and callers must parse the returned strings themselves.
 */
using System;
using System.Xml.Serialization;
using Xamarin.Forms.PlatformConfiguration;

namespace Jaldatra.CydeTro.Data
{
    public class IssuesManager
    {
        /// <summary>
        /// Assigned only in the constructor and used by every method, so passing a null service
        /// makes each later call throw NullReferenceException.
        /// </summary>
        ISoapService soapService;
        public IssuesManager(ISoapService service)
        {
            soapService = service;
        }

        /// <summary>
        /// Passes all nineteen arguments in interface order; since many share a type (string,
        /// int?), swapping two would still compile but send wrong values.
        /// </summary>
        public string ReportIssueAndRegisterUser(int? ReporterID, string Name, string Email, string Password, string PhoneNumber, int? AccountID, string Subject, string Message, string FileName, Byte[] File, string FileType, int FileLength, decimal? Latitude, decimal? Longitude, int? CategoryID, int? ImageRotation, string Device, int? TypeID, decimal Quantity)
        {
            return soapService.ReportIssueAndRegisterUser(ReporterID, Name, Email, Password, PhoneNumber, AccountID, Subject, Message, FileName, File, FileType, FileLength, Latitude, Longitude, CategoryID, ImageRotation, Device, TypeID, Quantity);
        }

        public string GetTypesAndSubTypes([XmlElement(IsNullable = true)] int? AccountID)
        {
            return soapService.GetTypesAndSubTypes(AccountID);
        }
        public string GetMyIssues(int ReporterID, int? AccountID, int? TypeID)
        {
            return soapService.GetMyIssues(ReporterID, AccountID, TypeID);
        }

        public string DeleteIssue(int ReporterID, int? AccountID, int IssueID)
        {
            return soapService.DeleteIssue(ReporterID, AccountID, IssueID);
        }
        public string GetNonDeliveredIssues(int ReporterID, int? AccountID, int? TypeID)
        {
            return soapService.GetNonDeliveredIssues(ReporterID, AccountID, TypeID);
        }
        public string ListDeliveryPoints()
        {
            return soapService.ListDeliveryPoints();
        }
        public string ListDeliveryPoint(string qrCode)
        {
            return soapService.ListDeliveryPoint(qrCode);
        }
        /// <summary>
        /// Unlike the reporter-first calls above, this one takes the issue, then the quantity, then
        /// the QR code.
        /// </summary>
        public string SetDelivered(int issueID, decimal quantity, string qrCode)
        {
            return soapService.SetDelivered(issueID, quantity, qrCode);
        }
    }
}
