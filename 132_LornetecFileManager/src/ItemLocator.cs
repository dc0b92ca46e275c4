/*
 * Addresses an item by its path segments plus an optional version, search query and page token,
 * and can rebuild itself from any object through a JSON round trip.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;


namespace Lornetec.FileManager {
    public class ItemLocator : IItemLocator {
        public List<string> Path {
            get => path_;
            set => path_ = value;
        }
        private List<string> path_;
        public string? VersionIdentifier {
            get => versionIdentifier_;
            set => versionIdentifier_ = value;
        }
        private string? versionIdentifier_;
        public string? SearchQuery {
            get => searchQuery_;
            set => searchQuery_ = value;
        }
        private string? searchQuery_;
        public string? PageToken {
            get => pageToken_;
            set => pageToken_ = value;
        }
        private string? pageToken_;
        /// <summary>
        /// The empty list assigned to path_ is immediately replaced by the argument, so Path holds
        /// the caller's list, null included. SearchQuery is never set here and starts null.
        /// </summary>
        public ItemLocator(List<string> path, string? versionIdentifier = null, string? pageToken = null){
            path_ = new List<string>();
            Path = path;
            VersionIdentifier = versionIdentifier;
            PageToken = pageToken;
        }
        /// <summary>
        /// Serializes obj with camel-case names, then deserializes the text as an ItemLocator. A
        /// null obj serializes to "null", which deserializes to null and throws
        /// InvalidOperationException.
        /// </summary>
        public static ItemLocator FromObject(object obj){
            var settings = new JsonSerializerSettings(){ContractResolver=new CamelCasePropertyNamesContractResolver()};
            return JsonConvert.DeserializeObject<ItemLocator>(JsonConvert.SerializeObject(obj,settings))??throw new InvalidOperationException("ItemLocator deserialization returned null.");
        }
        /// <summary>
        /// Works the same way for a list; each element must carry fields that map onto ItemLocator.
        /// </summary>
        public static List<ItemLocator> FromListObject(object obj){
            var settings = new JsonSerializerSettings(){ContractResolver=new CamelCasePropertyNamesContractResolver()};
            return JsonConvert.DeserializeObject<List<ItemLocator>>(JsonConvert.SerializeObject(obj,settings))??throw new InvalidOperationException("ItemLocator list deserialization returned null.");
        }
    }
}
