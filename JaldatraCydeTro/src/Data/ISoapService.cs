/*
 * Declares the remote operations the app calls; each one takes plain or nullable values and
 * returns its reply as a single string, which callers must parse.
 */
using System;
using System.Xml.Serialization;
using static System.Net.Mime.MediaTypeNames;

namespace Jaldatra.CydeTro.Data
{
    public interface ISoapService
    {
        string ReportIssueAndRegisterUser(int? ReporterID, string Name, string Email, string Password, string PhoneNumber, int? AccountID, string Subject, string Message, string FileName, Byte[] File, string FileType, int FileLength, decimal? Latitude, decimal? Longitude, int? CategoryID, int? ImageRotation, string Device, int? TypeID, decimal Quantity);
        /// <summary>
        /// IsNullable makes XmlSerializer write a null AccountID as an explicit nil element instead
        /// of leaving the element out.
        /// </summary>
        string GetTypesAndSubTypes([XmlElement(IsNullable = true)] int? AccountID);
        string GetMyIssues(int ReporterID, int? AccountID, int? TypeID);
        string DeleteIssue(int ReporterID, int? AccountID, int IssueID);
        string GetNonDeliveredIssues(int ReporterID, int? AccountID, int? TypeID);
        string ListDeliveryPoints();
        string ListDeliveryPoint(string qrCode);
        string SetDelivered(int issueID, decimal quantity, string qrCode);

    }
}
