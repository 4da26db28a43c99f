/*
 * Static holder of the same strict and loose mode strings as BrPhoenixControlImpl, plus its own
 * separate BrNullCapabilities instance.
 */
using System.Net.Security;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;

namespace Norvirex.DataControl
{
    public static class PhoenixControlUtility
    {
        public static IBrCapabilities NULL_CAPS = new BrNullCapabilities();
        public static string PB_MODE_STRICT = "strict";
        public static string PB_MODE_LOOSE = "loose";


    }

}
