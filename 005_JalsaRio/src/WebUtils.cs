namespace JalsaRio {
    using System.Net;
    using System.Text;
    using System.IO;

    /// <summary>
    /// Utilities relating to web requests.
    /// </summary>
    public static class WebUtils {
        public static string GetPost(string url, string agent, params string[] postdata) {
            string returnStr;

            string postBody = string.Empty;
            // postdata holds name/value pairs in order and must have an even, nonzero length; only
            // values are URL-encoded. ("q","a b","n","1") gives "q=a+b&n=1".
            for (int i = 0; i < postdata.Length; i += 2) { //incl. tag
                string encodedValue = WebUtility.UrlEncode(postdata[i + 1]);
                postBody = postBody + "&" + postdata[i]
                    + "=" + encodedValue;
            }
            // Drops the '&' added before the first pair.
            postBody = postBody.Remove(0, 1);

            //Encode the parameters as form data
            byte[] formData = new ASCIIEncoding().GetBytes(postBody);

            //First, the outgoing request
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "POST";
            req.ContentType = "application/x-www-form-urlencoded";
            req.ContentLength = formData.Length;
            req.UserAgent = agent;

            //Get a handle on the outgoing stream and write the encoded data
            //into it
            Stream outputStream = req.GetRequestStream();
            outputStream.Write(formData, 0, formData.Length);
            outputStream.Close();

            //Now, the incoming response
            using (StreamReader sr = new StreamReader(req.GetResponse().GetResponseStream())) {
                returnStr = sr.ReadToEnd();
                sr.Close();
            }

            return returnStr;
        }//end GetPost
    }
}
