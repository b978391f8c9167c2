using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jaldatra.CydeTro.Dependency_Services;
using Jaldatra.CydeTro.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace Jaldatra.CydeTro.Utils
{
    /// <summary>
    /// Calls to the web service off the main thread. Each one reads the response's "Data" array and
    /// returns null (or false) when the service answers "Error" or the call fails.
    /// </summary>
    public static class StaticMethods
    {
        // Categories (no ParentID) and types, by their ID.
        public static Dictionary<int, TypesWS> typesDic = new Dictionary<int, TypesWS>();

        public static bool CheckConnection()
        {
            var networkConnection = DependencyService.Get<INetworkConnection>();
            return networkConnection != null && networkConnection.CheckInternetConnection();
        }

        public static async Task GetTypes()
        {
            var types = await OffMainThread(() => JsonConvert.DeserializeObject<JSONObjectList>(App.IssuesManager.GetTypesAndSubTypes(null)).DT);

            if (types != null)
            {
                typesDic = types.ToDictionary(t => t.ID);
            }
        }

        public static Task<List<Issue>> GetMyIssues()
        {
            int reportID = ConfigUtils.ReportID;
            return GetData<Issue>(() => App.IssuesManager.GetMyIssues(reportID, null, null));
        }

        public static Task<List<Issue>> GetNonDeliveredIssues(int reportID, int? typeID = null)
        {
            return GetData<Issue>(() => App.IssuesManager.GetNonDeliveredIssues(reportID, null, typeID));
        }

        public static Task<List<DeliveryPoint>> ListDeliveryPoints()
        {
            return GetData<DeliveryPoint>(() => App.IssuesManager.ListDeliveryPoints());
        }

        // null when the service does not know the code.
        public static async Task<DeliveryPoint> ListDeliveryPoint(string code)
        {
            var deliveryPoints = await GetData<DeliveryPoint>(() => App.IssuesManager.ListDeliveryPoint(code));
            return deliveryPoints?.FirstOrDefault();
        }

        public static async Task<bool> SetDelivered(int issueID, decimal quantity, string qrCode)
        {
            return await GetData<JToken>(() => App.IssuesManager.SetDelivered(issueID, quantity, qrCode)) != null;
        }

        public static async Task<bool> DeleteIssue(int issueID)
        {
            int reportID = ConfigUtils.ReportID;
            return await GetData<JToken>(() => App.IssuesManager.DeleteIssue(reportID, null, issueID)) != null;
        }

        static Task<List<T>> GetData<T>(Func<string> call)
        {
            return OffMainThread(() => (JObject.Parse(call())["Data"] as JArray)?.ToObject<List<T>>());
        }

        // Runs the call off the main thread; a failure gives null.
        public static Task<T> OffMainThread<T>(Func<T> call) where T : class
        {
            return Task.Run(() =>
            {
                try
                {
                    return call();
                }
                catch (Exception)
                {
                    return null;
                }
            });
        }
    }
}
