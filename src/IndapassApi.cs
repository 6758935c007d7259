/*
 * Signs a user in to the Indapass service through a chain of form-encoded POST requests and keeps
 * the resulting token and psid in public fields. authenticate runs the steps in order:
 * init_session gets a token, get_psid trades it for a psid, login signs in under that psid, and
 * request_token replaces the token. Each step goes through sendRequest, which blocks until a
 * pool-thread callback delivers the reply. It then goes through GetResponse, which parses the JSON
 * and sets errorCode on a failed reply. A step returns false when its reply is missing,
 * unparseable or not a success.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;

namespace FaxSendUtility
{
    class IndapassApi
    {
        protected string username;
        protected string password;
        /// <summary>
        /// Each request appends its own path, such as api/login, directly to this base, so the base
        /// must end where those paths can follow.
        /// </summary>
        protected string url = Properties.Settings.Default.IndapassUrl;
        /// <summary>
        /// Set from content.token by init_session, logout and request_token, and sent inside the
        /// params JSON by get_psid.
        /// </summary>
        public string token;
        /// <summary>
        /// Set by get_psid and sent as its own form field by login, logout and request_token.
        /// </summary>
        public string psid;
        public string LastError = "";
        /// <summary>
        /// Reset to 0 by each GetResponse call and set from the reply only on a non-success reply,
        /// so it always describes the latest request.
        /// </summary>
        public int errorCode = 0;
        /// <summary>
        /// True only after a login whose reply has messageType Success. It is cleared at the start
        /// of each authenticate.
        /// </summary>
        public bool indaAuth = false;

        /// <summary>
        /// Null or empty arguments leave the fields null. When both are given, the whole
        /// authenticate chain runs here and blocks the constructor on network calls. Its result is
        /// visible only through indaAuth, token and psid.
        /// </summary>
        public IndapassApi(string username = null, string password = null)
        {
            if (!String.IsNullOrEmpty(username))
                this.username = username;

            if (!String.IsNullOrEmpty(password))
                this.password = password;

            // Direct auth
            if (!String.IsNullOrEmpty(username) && !String.IsNullOrEmpty(password))
                authenticate();
        }

        ~IndapassApi()
        {
        }

        /// <summary>
        /// Returns the parsed reply only when its result field is the text success. It returns null
        /// for text that is not a JSON object, for a reply without result, and for a non-success
        /// reply; in the last case errorCode is also read. Example:
        /// {"result":"error","errorCode":204} gives null with errorCode 204.
        /// </summary>
        private JToken GetResponse(String json)
        {
            LastError = "";
            errorCode = 0;
            JToken jsonResp;

            try
            {
                jsonResp = JObject.Parse(json);
            } catch(Exception)
            {                
                return null;
            }

            // invalid indapass request

            if (jsonResp == null || jsonResp["result"] == null) 
                return (null);

            // check if we received a success response
            JToken result = jsonResp["result"];

            if (result == null)
            {
                MessageBox.Show("Indapass result empty");
                return null;
            }
            if (result.ToString() == "success")
                return (jsonResp);
            else
            {
                errorCode = int.Parse(jsonResp["errorCode"].ToString());
                return null;
            }

        }
        /// <summary>
        /// Runs on a thread-pool thread. It stores the response and its stream in the shared state
        /// and then sets allDone, which sendRequest is waiting on, also when the request failed.
        /// </summary>
        public static void RespCallback(IAsyncResult asyncRes)
        {
            RequestState reqState = (RequestState)asyncRes.AsyncState;
            WebRequest req = reqState.request;

            try
            {
                reqState.response = req.EndGetResponse(asyncRes);

                Stream postResponseStream = reqState.response.GetResponseStream();

                reqState.responseStream = postResponseStream;
            }
            catch (WebException)
            {
                // No response stream: sendRequest then fails and shows conn_err.
            }

            reqState.allDone.Set();
        }
        /// <summary>
        /// Posts the pairs to url plus urlSuffix and returns the raw reply bytes, after adding
        /// partner_id to the caller's own collection. Any exception shows conn_err and yields an
        /// empty array. Callers then parse an empty string, GetResponse returns null and the step
        /// returns false.
        /// </summary>
        protected byte[] sendRequest(NameValueCollection values, string urlSuffix)
        {
            byte[] respData;

            try
            {
                WebRequest webRequest = WebRequest.Create(url + urlSuffix);

                webRequest.Headers.Add("Pragma", "no-cache");
                webRequest.Method = "POST";
                webRequest.ContentType = "application/x-www-form-urlencoded";

                values.Add("partner_id", "YOUR_PARTNER_ID");

                bool firstLine = true;
                byte[] data = null;

                using (Stream stream = webRequest.GetRequestStream())
                {
                    // Pairs are joined as key=value with '&' between them, as in
                    // "psid=x&params=y". Values are URL-encoded, so the text is ASCII.
                    foreach (string key in values.Keys)
                    {
                        if (firstLine)
                        {
                            data = Encoding.ASCII.GetBytes(String.Format("{0}={1}", key, WebUtility.UrlEncode(values[key])));
                            firstLine = false;
                        } else
                            data = Encoding.ASCII.GetBytes(String.Format("&{0}={1}", key, WebUtility.UrlEncode(values[key])));

                        stream.Write(data, 0, data.Length);
                    }
                }

                // Shared with RespCallback. It carries the request in and brings the response, its
                // stream and the allDone signal back.
                RequestState reqState = new RequestState();

                reqState.request = webRequest;

                // Begun on a pool thread: under Mono, begun on a UI thread, its work may wait for
                // that thread, which blocks below.
                ThreadPool.QueueUserWorkItem(state => webRequest.BeginGetResponse(new AsyncCallback(RespCallback), reqState));

                // Waits with no timeout until RespCallback sets allDone, which it does both on
                // success and on a WebException.
                reqState.allDone.WaitOne();

                Stream respStr = reqState.responseStream;

                using (MemoryStream memStr = new MemoryStream())
                {
                    respStr.CopyTo(memStr);

                    // Closed only after the body has been fully copied, because closing the
                    // response also closes the stream being read.
                    reqState.response.Close();

                    respData = memStr.ToArray();
                }
             } catch (Exception) // No connection to server
            {
                MessageBox.Show(Babel.Msg("conn_err"), "Indapass error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return (new byte[0]);
            }

             return respData;
        }

        /// <summary>
        /// Clears token first, so a failed reply leaves it null. get_psid would then send it as an
        /// empty string, since concatenating null adds nothing.
        /// </summary>
        public bool init_session()
        {
            token = null;

            NameValueCollection values = new NameValueCollection
            {
                { "params", "{\"partner_id\":\"YOUR_PARTNER_ID\"}" },
            };

            byte[] respData = sendRequest(values, "api/init_session");

            // The raw reply text is printed to the console before parsing, as in the other steps.
            Console.WriteLine(Encoding.UTF8.GetString(respData));

            JToken resp = GetResponse(Encoding.UTF8.GetString(respData));

            if (resp == null || resp["content"] == null || resp["content"]["token"] == null )
                return (false);

            token = resp["content"]["token"].ToString();

            return (true);
        }
        /// <summary>
        /// Clears psid, sends the current token inside the params JSON and takes the psid from
        /// content.psid.
        /// </summary>
        public bool get_psid()
        {
            psid = null;

            NameValueCollection values = new NameValueCollection
            {
                { "params", "{\"partner_id\":\"YOUR_PARTNER_ID\",\"token\":\"" + token + "\"}" },
            };

            byte[] respData = sendRequest(values, "api/get_psid");

            Console.WriteLine(Encoding.UTF8.GetString(respData));

            JToken resp = GetResponse(Encoding.UTF8.GetString(respData));

            if (resp == null || resp["content"] == null || resp["content"]["psid"] == null)
                return (false);

            psid = resp["content"]["psid"].ToString();

            return (true);
        }

        /// <summary>
        /// Third step: signs in under the psid with the stored name and password. The user name is
        /// URL-encoded before it goes into the params text, and the password is written as a JSON
        /// string. indaAuth becomes true only when messageType is "Success"; a success reply with
        /// another messageType still returns true.
        /// </summary>
        public bool login()
        {
            NameValueCollection values = new NameValueCollection
            {
                { "psid",  psid },
                { "params", "{\"authtype\":\"password\",\"partner_id\":\"YOUR_PARTNER_ID\",\"username\":\"" + 
                            WebUtility.UrlEncode(username) + "\",\"password\":" + JsonConvert.ToString(password) + "}" },
            };

            byte[] respData = sendRequest(values, "api/login");

            Console.WriteLine(Encoding.UTF8.GetString(respData));

            JToken resp = GetResponse(Encoding.UTF8.GetString(respData));

            // A null reply with errorCode 0 means the text did not parse or had no result field. A
            // non-zero errorCode means the server answered with an error, handled below.
            if (resp == null && errorCode == 0)
                return (false);

            // Code 204 gets its own message and any other non-zero code a general sign-in message.
            // Both paths clear indaAuth and return false.
            if (errorCode == 204)
            {
                MessageBox.Show("Ismeretlen felhasználónév vagy jelszó");
                indaAuth = false;
                return (false);
            }
            else if (errorCode != 0)
            {
                MessageBox.Show("Indapass bejelentkezési hiba");
                indaAuth = false;
                return (false);
            }

            if (resp == null || resp["messageType"] == null)
                return (false);

            if (resp["messageType"].ToString() == "Success")
                indaAuth = true;

            return (true);
        }
        /// <summary>
        /// Sends the psid and, like request_token, takes a new token from content.token. It returns
        /// false when the reply carries no token, even if the server reported success.
        /// </summary>
        public bool logout()
        {
            NameValueCollection values = new NameValueCollection
            {
                { "psid",  psid  },
                { "params", "{\"partner_id\":\"YOUR_PARTNER_ID\"}" }
            };

            byte[] respData = sendRequest(values, "api/logout");

            Console.WriteLine(Encoding.UTF8.GetString(respData));

            JToken resp = GetResponse(Encoding.UTF8.GetString(respData));

            if (resp == null   || resp["content"] == null || resp["content"]["token"] == null)
                return (false);

            token = resp["content"]["token"].ToString();

            return (true);
        }

        /// <summary>
        /// Last step of authenticate. It asks under the psid for a token with request_for indafax
        /// and overwrites the token field with it.
        /// </summary>
        public bool request_token()
        {
            NameValueCollection values = new NameValueCollection
            {
                { "psid",  psid  },
                { "params", "{\"partner_id\":\"YOUR_PARTNER_ID\",\"request_for\":\"indafax\"}" }
            };

            byte[] respData = sendRequest(values, "api/request_token");

            Console.WriteLine(Encoding.UTF8.GetString(respData));

            JToken resp = GetResponse(Encoding.UTF8.GetString(respData));

            if (resp == null || resp["content"] == null || resp["content"]["token"] == null)
                return (false);

            token = resp["content"]["token"].ToString();

            return (true);
        }

        /// <summary>
        /// Each step runs only if all earlier ones returned true, because &amp;&amp; stops at the
        /// first false, but every 200 ms pause still runs. Example: if get_psid fails, login and
        /// request_token are skipped. The call returns false after two requests and 600 ms of
        /// sleeping.
        /// </summary>
        public bool authenticate()
        {
            bool retVal = true;

            indaAuth = false;

            retVal = retVal && init_session();
            Thread.Sleep(200);
            retVal = retVal && get_psid();
            Thread.Sleep(200);
            retVal = retVal && login();
            Thread.Sleep(200);
            retVal = retVal && request_token();

            return (retVal);
        }

        /// <summary>
        /// Unlike the constructor, this stores the arguments even when null or empty, then reruns
        /// the full chain.
        /// </summary>
        public bool authenticate(string username, string password)
        {
            this.username = username;
            this.password = password;

            return (authenticate());
        }
    }
}
