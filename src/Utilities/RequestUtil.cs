/*
 * Sends a GET request with the given pairs as a query string, then prints the response body or the
 * exception message.
 */
using System;
using System.Linq;
using System.Net;
using System.IO;
using System.Collections.Generic;
using System.Web;

namespace FFXIVHook.Utilities
{
	class RequestUtil
	{

		public static void MakeRequest(string url, Dictionary<string, string> args)
		{
            try {
			// Builds base?&k1=v1&k2=v2; values are URL-encoded, but keys are appended as given.
			if (url.Last() != '?') {
			    url += "?";
			}

			  foreach (var key in args.Keys) {
                   url += "&" + key + "=" + HttpUtility.UrlEncode(args[key]);
               }
			

			string responseAsString = string.Empty;

			var request = (HttpWebRequest)WebRequest.Create(url);
            request.AutomaticDecompression = DecompressionMethods.GZip;

		    using (HttpWebResponse response = (HttpWebResponse) request.GetResponse())
		    using (Stream stream = response.GetResponseStream())
		    using (StreamReader reader = new StreamReader(stream)) {
		        responseAsString = reader.ReadToEnd();
		    }
		

			
			Console.WriteLine(responseAsString);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
		}
	}
}
