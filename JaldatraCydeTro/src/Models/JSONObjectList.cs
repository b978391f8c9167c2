/*
 * Maps a JSON object whose DATA array holds TypesWS entries into a list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Jaldatra.CydeTro.Models
{
    public class JSONObjectList
    {
        [JsonProperty("DATA")]
        public List<TypesWS> DT { get; set; }
    }
}
