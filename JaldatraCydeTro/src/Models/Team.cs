/*
 * Team with ID and Name; Json.NET throws if either is missing or null.
 */
using Newtonsoft.Json;

namespace Jaldatra.CydeTro.Models
{
    [JsonObject(ItemRequired = Required.Always)]
    public class Team
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }
}
