/*
 * Talks to a JSON fax web API through multipart POST requests. sendRequest adds the fixed API
 * fields and the current Babel language, writes each form field and file part, then waits on a
 * RequestState event while a pool thread fetches the response. It returns the body bytes, or an
 * empty array after showing a connection error. GetResponse parses that body and returns the entry
 * for the called action only when its result is "1"; otherwise it records the error or reason in
 * LastError. login stores the session id and faxbox list that validate, send, getFaxStatus and
 * logout reuse, so login must succeed before those calls.
 */
using System;
using System.Security;
using System.IO;
using System.Net;
using System.Text;
using System.Collections.Generic;
using System.Collections.Specialized;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading;
using System.Collections;
using System.Windows.Forms;

namespace FaxSendUtility
{

    /// <summary>
    /// One file part for sendRequest. Stream must be a MemoryStream, because sendRequest casts it
    /// to read the bytes.
    /// </summary>
    public class UploadFile
    {
        public UploadFile()
        {
            ContentType = "application/octet-stream";
        }
        public string Name { get; set; }
        public string Filename { get; set; }
        public string ContentType { get; set; }
        public Stream Stream { get; set; }
    }

    /// <summary>
    /// Shared between sendRequest and RespCallback. The callback fills response and responseStream,
    /// then sets allDone, which releases the waiting sendRequest.
    /// </summary>
    public class RequestState
    {
        public WebRequest request;
        public WebResponse response;
        public Stream responseStream;
        public ManualResetEvent allDone;

        public RequestState()
        {
            request = null;
            responseStream = null;
            allDone = new ManualResetEvent(false);
        }
    }

    /// <summary>
    /// Status fields from get_fax_status. inProgress is filled only when position is "outbox" and
    /// otherwise stays false.
    /// </summary>
    public class FaxStatus
    {
        public string position { get; set; }
        public bool inProgress { get; set; }
        public int disposition { get; set; }
        public string dispMsg { get; set; }
    }

    class ObrirenApi
    {
        //API URLS:

        protected string url = Properties.Settings.Default.FaxApiUrl;

        protected string username;
        protected string password;
        /// <summary>
        /// Session id from a successful login. Null means offline, which is what IsOnline reports.
        /// </summary>
        protected string sid;
        /// <summary>
        /// When true, login sends username and password as the cp and cpsid fields of the
        /// auth3p_cpsid action.
        /// </summary>
        public bool thirdpartyAuth;

        /// <summary>
        /// String array of faxbox entries from the last login; it is null until a login succeeds.
        /// </summary>
        public Array Faxboxes { get; set; }

        protected bool secure = true;

        public string LastError = "";

        /// <summary>
        /// Expects a body shaped like {"onfax_result": {func: {"result", "error" or "reason"}}}. It
        /// returns null for unparsable JSON, for a missing func entry, for a missing result
        /// (showing any error text in a message box), or for a result other than "1". For example,
        /// result "0" with reason "bad password" returns null and sets LastError to "bad password".
        /// </summary>
        private JToken GetResponse(string json, string func)
        {
            LastError = "";
            JToken result;
            try
            {
                result = JObject.Parse(json);
            }
            catch (Exception)
            {
                return null;
            }
            if (result == null || result["onfax_result"] == null || result["onfax_result"][func] == null) 
            {
                return null;
            }

            JToken res = result["onfax_result"][func]["result"];
            if (res == null)
            {
                JToken error = result["onfax_result"][func]["error"];
                if (error != null)
                {
                    LastError = error.ToString();
                    MessageBox.Show(LastError);
                }
                return null;
            }
            if (res.ToString() != "1")
            {
                // A failed login also drops any earlier session id.
                if (func == "login") sid = null;
                LastError = result["onfax_result"][func]["reason"].ToString();
                return null;
            }
            return result["onfax_result"][func];
        }

        public ObrirenApi(bool thirdpartyAuthMode = false)
        {
            username = null;
            password = null;
            thirdpartyAuth = thirdpartyAuthMode;
        }

        /// <summary>
        /// Empty arguments leave the fields null. login runs at once only when both are given;
        /// otherwise the caller must call login itself.
        /// </summary>
        public ObrirenApi(string username, string password, bool thirdpartyAuthMode = false, bool secure = true)
        {          
            if (!String.IsNullOrEmpty(username))
                this.username = username; 
            if (!String.IsNullOrEmpty(password))
                this.password = password;
            this.secure = secure;

            thirdpartyAuth = thirdpartyAuthMode;
            
            if (!String.IsNullOrEmpty(username) && !String.IsNullOrEmpty(password))
                login();
        }

        /// <summary>
        /// Ends an open session when the object is collected.
        /// </summary>
        ~ObrirenApi()
        {
            if (sid != null)
                logout();
        }

        // Callback invoked once the asynchronous request for URL data is complete
        public static void RespCallback(IAsyncResult asyncRes)
        {
            RequestState rs = (RequestState)asyncRes.AsyncState;
            WebRequest req = rs.request;
            try
            {
                rs.response = req.EndGetResponse(asyncRes);
                Stream data = rs.response.GetResponseStream();
                rs.responseStream = data;
            }
            catch (WebException)
            {
                // No response stream: sendRequest then fails and shows conn_err.
            }
            // This is set on every path, so the waiting sendRequest is always released. After a
            // failure, responseStream stays null.
            rs.allDone.Set();
        }

        protected byte[] sendRequest(NameValueCollection values, IEnumerable<UploadFile> files=null)
        {
            string baseurl;
            if (secure) baseurl = "https://" + url;
            else baseurl = "http://" + url;

            WebRequest request;
            try
            {
                request = WebRequest.Create(baseurl);
                request.Method = "POST";

                // The header boundary is dashes plus the clock ticks in hex. Each body part is
                // introduced by that boundary with two extra leading dashes, and the body closes
                // with the same marker followed by two trailing dashes, as multipart form data
                // requires.
                var boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x", System.Globalization.NumberFormatInfo.InvariantInfo);
                request.ContentType = "multipart/form-data; boundary=" + boundary;
                boundary = "--" + boundary;

                // onfaxapi specific parameters
                values.Add("load", "fax_api");
                // These are added to the caller's own collection. Passing the same collection
                // twice gives each of these keys two values, which values[key] joins with a comma.
                values.Add("version", "2.0");
                values.Add("format", "json");
                values.Add("lang", Babel.get().currentLang);
                

                using (var requestStream = request.GetRequestStream())
                {
                    // Write / preprare API params
                    foreach (string key in values.Keys)
                    {
                        // Write the values
                        byte[] bytes = System.Text.Encoding.ASCII.GetBytes(boundary + Environment.NewLine);
                        requestStream.Write(bytes, 0, bytes.Length);
                        bytes = System.Text.Encoding.ASCII.GetBytes(String.Format("Content-Disposition: form-data; name=\"{0}\"{1}{1}",key, Environment.NewLine));
                        requestStream.Write(bytes, 0, bytes.Length);
                        // Field values are written as UTF-8, while the boundary and header lines
                        // above are ASCII.
                        bytes = System.Text.Encoding.UTF8.GetBytes(values[key] + Environment.NewLine);
                        requestStream.Write(bytes, 0, bytes.Length);
                    }

                    //Write file attachements                
                    if (files != null)
                    {
                        foreach (UploadFile file in files)
                        {
                            // ToArray copies the whole buffer whatever the stream's current
                            // position is.
                            var data = ((MemoryStream)file.Stream).ToArray();
                            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(boundary + Environment.NewLine);
                            requestStream.Write(bytes, 0, bytes.Length);

                            bytes = System.Text.Encoding.UTF8.GetBytes(String.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"{2}",file.Name, file.Filename, Environment.NewLine));
                            requestStream.Write(bytes, 0, bytes.Length);

                            bytes = System.Text.Encoding.ASCII.GetBytes(String.Format("Content-Type: {0}{1}",file.ContentType, Environment.NewLine));
                            requestStream.Write(bytes, 0, bytes.Length);

                            bytes = System.Text.Encoding.ASCII.GetBytes(String.Format("Content-Length: {0}{1}{1}", data.Length, Environment.NewLine));
                            requestStream.Write(bytes, 0, bytes.Length);

                            requestStream.Write(data, 0, data.Length);
                            bytes = System.Text.Encoding.ASCII.GetBytes(Environment.NewLine);
                            requestStream.Write(bytes, 0, bytes.Length);
                        }
                    }

                    // Write trailing
                    byte[] trailer = System.Text.Encoding.ASCII.GetBytes(boundary + "--");
                    requestStream.Write(trailer, 0, trailer.Length);
                }

                RequestState rs = new RequestState();
                rs.request = request;
                // Put the request into the state object so it can be passed around. Begun on a pool
                // thread: under Mono, begun on the UI thread, its work may wait for that thread, which
                // blocks below.
                ThreadPool.QueueUserWorkItem(state => request.BeginGetResponse(new AsyncCallback(RespCallback), rs));

                // Start the asynchronous operation.
                // Block the current thread until all operations are complete.
                rs.allDone.WaitOne();

                // Response should be filled out.  Get the data out of the response stream.
                using (var content = rs.responseStream)
                {
                    // Write the output to an array of bytes
                    using (var memory = new MemoryStream())
                    {
                        // If the callback caught a WebException, content is null. The using
                        // accepts null, but CopyTo then throws, which lands in the catch below.
                        content.CopyTo(memory);
                        rs.response.Close();
                        return memory.ToArray();
                    }
                }
            }
            catch (Exception)
            {
                MessageBox.Show(Babel.Msg("conn_err"), Babel.Lbl("error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // Callers get an empty array after any failure. GetResponse fails to parse it and
            // returns null.
            return new byte[0];
        }

        public bool IsOnline()
        {
            return (sid != null);
        }

        public bool login()
        {
            // Clearing first means a failed attempt leaves the object offline with no faxbox list.
            sid = null;
            Faxboxes = null;
            NameValueCollection login;
            if (thirdpartyAuth){
                login = new NameValueCollection();
                login.Add("action", "auth3p_cpsid");
                login.Add("cp", username);
                login.Add("cpsid", password);
            } else {
                login = new NameValueCollection();
                login.Add("action", "login");
                login.Add("username", username);
                login.Add("password", password);
            }

            byte[] resp = sendRequest(login);

            // The action name is also the key that GetResponse looks under, so login and
            // auth3p_cpsid responses are each read from their own entry.
            JToken result = GetResponse(Encoding.UTF8.GetString(resp), login["action"]);
            if (result == null) return false;
            sid = result["sid"].ToString();

            // count sets the array size. For example, count 2 reads faxboxes[0] and faxboxes[1] as
            // strings.
            int fb_count = Convert.ToInt32(result["count"].ToString());
            Faxboxes = new System.String[fb_count];
            for (int i = 0; i < fb_count; i++)
            {
                Faxboxes.SetValue(result["faxboxes"][i].ToString(), i);
            }
            return true;
        }

        /// <summary>
        /// Replaces the stored credentials and scheme, then runs the login above.
        /// </summary>
        public bool login(string username, string password, bool secure=true)
        {
            this.username = username;
            this.password = password;
            this.secure = secure;
            return login();
        }

        public void logout()
        {
            var request = new NameValueCollection();
            request.Add("action", "logout");
            request.Add("sid", sid);
            // The session id is cleared before the request, so the object reads as offline even if
            // the request fails.
            sid = null;
            sendRequest(request);
        }

        /// <summary>
        /// Returns true only when the server accepts the validation for this faxbox, number and
        /// page count. Any failure, including a missing session, gives false.
        /// </summary>
        public bool validate(string FaxboxNumber, string FaxNumber, int Pages)
        {
            var request = new NameValueCollection {
                 {"action", "validation"},
                 {"sid", sid},
                 {"fax_num", FaxboxNumber},
                 {"fax1", FaxNumber},
                 {"pagescount", Pages.ToString()},
            };

            byte[] resp = sendRequest(request);

            JToken result = GetResponse(Encoding.UTF8.GetString(resp), "validation");

            if (result == null) return false;
            return true;
        }

        /// <summary>
        /// Uploads the document as one file part named document with the filename image.tif.
        /// Returns the server's faxid, or null when the call fails or no faxid comes back.
        /// </summary>
        public string send(string faxBoxNumber, string faxNumber, FaxDocument doc)
        {
            var request = new NameValueCollection {
                 {"action", "send_fax"},
                 {"sid", sid},
                 {"fax_num", faxBoxNumber},
                 {"fax1", faxNumber},
                 {"normalize", "true"},
                 {"pagescount", string.Format("{0}", doc.pageCount)}
            };


            UploadFile[] files = new UploadFile[]{
                 new UploadFile{
                     Name = "document",
                     Filename = "image.tif",
                     Stream = doc.GetStream()
                }
            };

            byte[] resp = sendRequest(request, files);

            JToken result = GetResponse(Encoding.UTF8.GetString(resp), "send_fax");

            if (result == null ) return null;
            if (result["fax_data"] != null && result["fax_data"]["faxid"] != null)
                return result["fax_data"]["faxid"].ToString();
            else
                return null;
        }

        /// <summary>
        /// Returns null when the call fails or when an expected field is missing or cannot be
        /// converted, since the catch covers conversion errors. For example, disposition "3"
        /// becomes 3, and in_progress "true" sets inProgress only when position is outbox.
        /// </summary>
        public FaxStatus getFaxStatus(string fax_id)
        {
            var request = new NameValueCollection {
                 {"action", "get_fax_status"},
                 {"sid", sid},
                 {"fax_id", fax_id},
            };

            byte[] resp = sendRequest(request);

            JToken result = GetResponse(Encoding.UTF8.GetString(resp), "get_fax_status");

            if (result == null) return null;

            try
            {
                FaxStatus status = new FaxStatus();
                JToken fd = result["fax_data"];
                status.position = fd["position"].ToString();
                status.disposition = Convert.ToInt32( fd["disposition"].ToString() );
                status.dispMsg = fd["status"].ToString();
                if (status.position == "outbox") status.inProgress = Convert.ToBoolean(fd["in_progress"].ToString());

                return status;
            }
            catch (Exception) {
                return null;
            }
        }
    }
}
