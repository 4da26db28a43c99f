using System;
using System.Web;

namespace Norvirex.Connection.Network.DataControlHttp
{
    public static class BrTool
    {
        /// <summary>The uri with the query parameter key set (added or replaced) to value, URL-encoded.</summary>
        public static Uri Set(Uri uri, string key, string value)
        {
            var query = HttpUtility.ParseQueryString(uri.Query);
            query[key] = value;
            return new UriBuilder(uri) { Query = query.ToString() }.Uri;
        }
    }
}
