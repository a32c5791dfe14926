/*
 * A synchronous REST client for a Crestron Home processor. _initializeConfig resets the login,
 * reads the rooms and then the lights, files each light under its room by roomId, and starts the
 * poll timer. It raises onLoad only after both reads succeed. Every request passes through call,
 * which logs in with the token when there is no auth key and logs in once more after a 401.
 * Initialisation, setLevel, poll and Dispose take lockHandle, so requests and level changes never
 * interleave. Failures are reported through the callbacks and come back as null or false rather
 * than as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.Devices
{
    // REST client of a Crestron Home processor: logs in with the access token, reads the rooms and lights, polls the lights
    public class SOLNOTECCrestronHome : IDisposable
    {
        //
        // ATTRIBUTES
        public Action<string, Exception> onException;
        /// <summary>
        /// onInvalidIP fires on a connection failure or a timeout. onInvalidLogin fires when the
        /// token login returns 401.
        /// </summary>
        public Action onInvalidIP, onInvalidLogin;
        public Action<string> onError;
        public Action<SOLNOTECBaseDevice> onUpdate;
        public Action<bool> onLoad;
        private Action<string> onConsole;

        // Processors use self-signed certificates
        private readonly HttpClient client = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (m, c, ch, e) => true }) { Timeout = TimeSpan.FromSeconds(10) };
        private readonly object lockHandle = new object();
        /// <summary>
        /// The whole list is replaced, never edited. A failed read therefore keeps the previous
        /// rooms, but polling has already stopped by then.
        /// </summary>
        private List<CrestronHomeRoom> rooms = new List<CrestronHomeRoom>();
        private Timer tPoll;
        /// <summary>
        /// sKey is the auth key the login returns; null means the next call logs in first.
        /// </summary>
        private string sURL, sToken, sKey;

        //
        // PROPS
        public List<CrestronHomeRoom> RoomsWithLights => rooms.Where(r => r.Lights.Count > 0).ToList();

        //
        // API
        public void setConsole(Action<string> console) => onConsole = console;

        // Logs in, reads the rooms and lights, then reads the lights every pollSeconds
        public void _initializeConfig(string address, string token, string path, int pollSeconds, bool dynamic)
        {
            try
            {
                lock (lockHandle)
                {
                    // Stops the old timer, so a second initialisation never leaves two timers
                    // polling.
                    tPoll?.Dispose();
                    sURL = $"https://{address}{path}/cws/api/";
                    sToken = token;
                    // Clearing the key forces a login with the new token.
                    sKey = null;
                    onConsole?.Invoke($"_initializeConfig {sURL}");

                    JToken jRooms = call(HttpMethod.Get, "rooms")?["rooms"];
                    // Lights are read only after the rooms were read.
                    JToken jLights = jRooms == null ? null : call(HttpMethod.Get, "lights")?["lights"];
                    // Returning here skips the onLoad call below.
                    if (jLights == null) return;

                    // A missing or non-numeric id, name or level makes a cast throw. The catch
                    // below reports it, and the previous rooms are kept.
                    var list = jRooms.Select(r => new CrestronHomeRoom(this) { RoomID = (int)r["id"], Name = (string)r["name"] }).ToList();
                    // A light whose roomId matches no room is dropped.
                    foreach (JToken l in jLights)
                        list.FirstOrDefault(r => r.RoomID == (int)l["roomId"])?.Lights.Add(new CrestronHomeLight(this) { LightID = (int)l["id"], Name = (string)l["name"], Level = (int)l["level"] });
                    rooms = list;

                    // For example, 30 seconds gives a first poll after 30000 ms and then one every
                    // 30000 ms. A value of 0 polls once, immediately. A negative value throws, and
                    // the catch reports it.
                    tPoll = new Timer(x => poll(), null, pollSeconds * 1000, pollSeconds * 1000);
                }
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECCrestronHome._initializeConfig", e);
                return;
            }

            // Called outside the lock, and only when both reads succeeded.
            onLoad?.Invoke(dynamic);
        }

        public void Dispose()
        {
            // Taking the lock means disposal cannot overlap an initialisation that is creating a
            // new timer.
            lock (lockHandle) tPoll?.Dispose();
            client.Dispose();
        }

        //
        // LOCAL
        // Sets the lights' level on the processor, then here
        internal bool setLevel(List<CrestronHomeLight> lights, int level)
        {
            lock (lockHandle)
            {
                // Sends {"lights":[{"id":…,"level":…,"time":0},…]}. The local levels change only
                // when the processor answers with a success status.
                if (call(HttpMethod.Post, "lights/SetState", new { lights = lights.Select(l => new { id = l.LightID, level, time = 0 }) }) == null) return false;
                foreach (CrestronHomeLight light in lights) light.Level = level;
                return true;
            }
        }

        // Reports each light whose level changed
        private void poll()
        {
            // Changes are collected under the lock and reported after it is released, so onUpdate
            // handlers run without holding it.
            var changed = new List<CrestronHomeLight>();
            try
            {
                lock (lockHandle)
                {
                    JToken jLights = call(HttpMethod.Get, "lights")?["lights"];
                    if (jLights == null) return;

                    foreach (JToken l in jLights)
                    {
                        CrestronHomeLight light = rooms.SelectMany(r => r.Lights).FirstOrDefault(x => x.LightID == (int)l["id"]);
                        // Skips IDs unknown since the last initialisation and levels that are
                        // unchanged.
                        if (light == null || light.Level == (int)l["level"]) continue;

                        light.Level = (int)l["level"];
                        changed.Add(light);
                    }
                }
            }
            catch (Exception e) { onException?.Invoke("SOLNOTECCrestronHome.poll", e); }

            foreach (CrestronHomeLight light in changed) onUpdate?.Invoke(light);
        }

        // Logs in when there is no key, and once more when the key has expired; null on failure
        private JObject call(HttpMethod method, string path, object body = null)
        {
            try
            {
                // Makes at most two passes: the second runs only after the request with the old
                // key returned 401. A second 401 ends the loop, and null is returned.
                for (int i = 0; i < 2; i++)
                {
                    if (sKey == null)
                    {
                        HttpResponseMessage login = send(HttpMethod.Get, "login", null, "Crestron-RestAPI-AuthToken", sToken);
                        // A 401 at login means the token is refused, so there is no retry.
                        if (login.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            onInvalidLogin?.Invoke();
                            return null;
                        }

                        // A failed login status or a missing "authkey" leaves sKey null, and the
                        // call returns null.
                        sKey = (string)read(login)?["authkey"];
                        if (sKey == null) return null;
                    }

                    HttpResponseMessage response = send(method, path, body, "Crestron-RestAPI-AuthKey", sKey);
                    // Statuses other than 401 go to read. A failure status yields null and raises
                    // onError.
                    if (response.StatusCode != HttpStatusCode.Unauthorized) return read(response);

                    onConsole?.Invoke("key expired");
                    sKey = null;
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                // A request error or an HttpClient timeout means the processor cannot be reached.
                onConsole?.Invoke($"{path}: {e.Message}");
                onInvalidIP?.Invoke();
            }
            catch (Exception e) { onException?.Invoke($"SOLNOTECCrestronHome {path}", e); }

            return null;
        }

        private HttpResponseMessage send(HttpMethod method, string path, object body, string header, string value)
        {
            var request = new HttpRequestMessage(method, sURL + path);
            request.Headers.Add(header, value);
            if (body != null) request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

            // Blocks the calling thread, which holds lockHandle, until the answer arrives or the
            // 10-second timeout passes.
            return client.SendAsync(request).GetAwaiter().GetResult();
        }

        private JObject read(HttpResponseMessage response)
        {
            // JObject.Parse throws when the body is not a JSON object, and call's general catch
            // reports that.
            if (response.IsSuccessStatusCode) return JObject.Parse(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());

            onError?.Invoke($"{response.RequestMessage.RequestUri.AbsolutePath}: {(int)response.StatusCode} {response.ReasonPhrase}");
            return null;
        }
    }
}
