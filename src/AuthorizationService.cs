/*
 * Exports an authorization entry point to native callers. It reads a string from a caller-owned
 * UTF-16 buffer, decides a status code and writes that code into a second buffer through
 * MqlString. Any of three flags short-circuits the result to "1". Otherwise a RestClient fetches a
 * status page with GET, and the result depends on whether the Base64 form of the input string
 * appears anywhere in the response text. RestClient turns caught network failures into returned
 * strings, so callers only ever inspect text, and GetResponse pulls a code out of such text.
 */
using System;
using System.Text;
using System.IO;
using System.Reflection;
using System.Net;

namespace GalreTra
{
    public class AuthorizationService
    {        
        /// <summary>
        /// Writes "1" to the second buffer when two, plus or Two is set, checked in that order.
        /// Otherwise it writes "1" if the status page contains Base64Encode of the input and "999"
        /// if not. qm is set to false on every path, and IS and four are not read. Both pointers
        /// must address writable buffers usable by MqlString, and the output buffer needs room for
        /// the reply plus a terminating byte.
        /// </summary>
        [RGiesecke.DllExport.DllExport]
        [System.Reflection.Obfuscation(Feature=nameof(RGiesecke.DllExport.DllExport))]        
        public static void AuthorizeDll(IntPtr pointer, IntPtr pointer2, bool two, bool plus, bool Two, bool IS, bool four,ref bool qm)
        {
            MqlString strBase64GUID = new MqlString(pointer);
            MqlString output = new MqlString(pointer2);
            string strGUID = strBase64GUID.Get();

            if (two)
            {
                qm = false;
                output.Set("1");
            }
            else
            {
                if (plus)
                {
                    qm = false;
                    output.Set("1");
                    return;
                }
                else
                {
                    if (Two)
                    {
                      
                        qm = false;
                        output.Set("1");
                        return;
                    }
                    else
                    {
                        // The request uses the GET verb that the RestClient constructor sets by
                        // default.
                        RestClient restClient = new RestClient();
                        string endPoint = "http://licensing.example/checksystemstatus.html";
                        restClient.endPoint = endPoint;



                        qm = false;
                       
                        // For caught failures, makeRequest returns error text instead of throwing.
                        // A failed request therefore reaches the search below as an ordinary
                        // string and normally yields "999".
                        string strResponse = restClient.makeRequest();

                        // Example: input "abc" becomes the UTF-8 bytes 61 62 63 and encodes to
                        // "YWJj", which is the text the page must contain.
                        string str = GalreTra.AuthorizationService.Base64Encode(strGUID);


                        // IndexOf with a string argument compares using the current culture. A
                        // match at any position counts, including one inside other text.
                        if (strResponse.IndexOf(str) != -1)
                        {

                            qm = false;



                            output.Set("1");
                        }
                        else
                        {
                            output.Set("999");
                        }
                    }
                }
            }

           
        }
        public static string Base64Encode(string plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }
        /// <summary>
        /// Extracts a code from response text using two patterns. The first is the text after a
        /// "resultCode" key; failing that, it is the text between the first "(" and the next ")".
        /// Any missing marker yields "Unknown error".
        /// </summary>
        public static string GetResponse(string str)
        {
            int responseCodeIndex = str.IndexOf("resultCode");

            string responseCode;

            if (responseCodeIndex == -1)
            {
                responseCodeIndex = str.IndexOf("(");

                if (responseCodeIndex == -1)
                    return "Unknown error";



                // Example: "Error (42) x" gives index 6, then the remainder "42) x", and finally
                // "42".
                responseCode = str.Substring(responseCodeIndex + 1);

                if (responseCode.IndexOf(")") == -1)
                    return "Unknown error";

                responseCode = responseCode.Substring(0, responseCode.IndexOf(")"));



                return responseCode;
            }

            // The 13 skips the 10 letters of resultCode plus the three characters between it and
            // the value. In {"resultCode":"200"}, index 2 + 13 = 15 is where 200 starts, and the
            // value runs to the next quote.
            if (responseCodeIndex + 13 > str.Length)
                return "Unknown error";

            responseCode = str.Substring(responseCodeIndex + 13);

            if (responseCode.IndexOf("\"") == -1)
                return "Unknown error";

            responseCode = responseCode.Substring(0, responseCode.IndexOf("\""));



            return responseCode;
        }
    }



    /// <summary>
    /// Member names pass through ToString() as the request's HTTP method, so they must be spelled
    /// exactly as the verbs.
    /// </summary>
    public enum httpVerb{
        GET,POST,PUT,DELETE
    }

    /// <summary>
    /// Wraps HttpWebRequest, and each call creates a new request. Set endPoint before calling any
    /// request method.
    /// </summary>
    class RestClient
    {
        public string endPoint { get; set; }
        public httpVerb httpMethod { get; set; }

        public RestClient()
        {
            endPoint = string.Empty;
            httpMethod = httpVerb.GET;
        }
        /// <summary>
        /// Posts profit and symbol as an ASCII form body, with values inserted exactly as passed;
        /// for example, "1.5" and "ABC" give profit=1.5&amp;symbol=ABC. Only the first line of the
        /// response is returned.
        /// </summary>
        public string makeRequestPost(string profit,string symbol)
        {
            string strResponseValue = string.Empty;

            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(endPoint);
                request.Method = "POST";
                request.Accept = "application/json; q=1.0, */*; q=0.1";

                string postData = "profit=" + profit;
                postData = postData + "&symbol=" + symbol;
                byte[] byteArray = Encoding.ASCII.GetBytes(postData);

                request.ContentType = "application/x-www-form-urlencoded";
                // ContentLength must equal the number of bytes written, so it is set from the
                // encoded array before the request stream is opened.
                request.ContentLength = byteArray.Length;
                using (Stream dataStream = request.GetRequestStream())
                {
                    dataStream.Write(byteArray, 0, byteArray.Length);
                }
                WebResponse httpResponse = request.GetResponse();
                using (StreamReader streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    strResponseValue = streamReader.ReadLine();
                }
            }
            catch (Exception ex)
            {
                // Caught failures become return values: the exception message for the three listed
                // types, and a fixed "Internal server error" otherwise. As a result, callers
                // cannot tell error text from a response body by type.
                if (ex is InvalidOperationException)
                {
                    return ex.Message;
                }

                if (ex is ProtocolViolationException)
                    return ex.Message;

                else if (ex is WebException)
                    return ex.Message;



                return "Internal server error";
            }

            return strResponseValue;

        }

        /// <summary>
        /// Follows the same flow as makeRequestPost, with only a symbol field in the body.
        /// </summary>
        public string makeRequestDate(string symbol)
        {
            string strResponseValue = string.Empty;

            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(endPoint);
                request.Method = "POST";
                request.Accept = "application/json; q=1.0, */*; q=0.1";

                string postData = "symbol=" + symbol;
                byte[] byteArray = Encoding.ASCII.GetBytes(postData);

                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = byteArray.Length;
                using (Stream dataStream = request.GetRequestStream())
                {
                    dataStream.Write(byteArray, 0, byteArray.Length);
                }
                WebResponse httpResponse = request.GetResponse();
                using (StreamReader streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    strResponseValue = streamReader.ReadLine();
                }
            }
            catch (Exception ex)
            {
                if (ex is InvalidOperationException)
                {
                    return ex.Message;
                }

                if (ex is ProtocolViolationException)
                    return ex.Message;

                else if (ex is WebException)
                    return ex.Message;



                return "Internal server error";
            }

            return strResponseValue;
            
        }

        public string makeRequest()
        {
            string strResponseValue = string.Empty;
            // This line sits outside the try block. An exception from WebRequest.Create for an
            // unusable endPoint therefore reaches the caller instead of becoming a returned
            // string.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(endPoint);
            request.Method = httpMethod.ToString();

            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    // GetResponse throws WebException for error statuses, and the catch handles
                    // those. This check covers any other status besides 200 that comes back
                    // without throwing.
                    if (response.StatusCode != HttpStatusCode.OK)
                        return "Error from server";

                    using (Stream responseStream = response.GetResponseStream()){
                        if (responseStream != null)
                        {
                            using (StreamReader reader = new StreamReader(responseStream))
                            {
                                // Unlike the POST methods, this reads the whole body.
                                strResponseValue = reader.ReadToEnd();
                            }
                        }
                    }
                      
                }
            }
            catch (Exception ex)
            {
                if (ex is System.InvalidOperationException)
                {
                    return ex.Message;
                }

                if (ex is ProtocolViolationException)
                    return ex.Message;

                else if (ex is WebException)
                    return ex.Message;



                return "Internal server error";
            }

            return strResponseValue;
        }
    }
}
