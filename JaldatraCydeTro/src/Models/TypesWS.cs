/*
 * Holds one type entry with its ID and name, plus an optional parent ID and parent name.
 */
using Newtonsoft.Json;

namespace Jaldatra.CydeTro.Models
{
    public class TypesWS
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int? ParentID { get; set; }
        public string ParentName { get; set; }

        /// <summary>
        /// There is no parameterless constructor, so Json.NET builds instances through this one,
        /// matching its parameters to JSON properties by name without regard to case.
        /// </summary>
        public TypesWS(int id, string name, int? parentID, string parentName)
        {
            ID = id;
            Name = name;
            ParentID = parentID;
            ParentName = parentName;
        }
    }

}
