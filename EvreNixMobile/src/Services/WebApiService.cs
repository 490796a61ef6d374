/*
 * Calls the app's JSON web API over HTTP. A shared generic helper sends a GET when there is no
 * request body and a JSON POST otherwise, checks the status, then deserialises the body with
 * Json.NET. The public methods differ in how failures reach the caller: GetSchools lets exceptions
 * propagate, Register turns them into a failed RegistrationResult, and UpdateStatus returns null.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using EvreNix.DTO;
using Newtonsoft.Json;
using System.IO;
using System.Net;

namespace EvreNix.Mobile.Services
{
    public class WebApiService
    {
        /// <summary>
        /// The address of the web API; the EVRENIX_API_URL environment variable points it
        /// elsewhere, such as at the stand-in in stubs/WebApi.
        /// </summary>
        private readonly string _urlBase = Environment.GetEnvironmentVariable("EVRENIX_API_URL") ?? "https://apiserver.example/api/";

        private Task<TResponse> Do<TResponse>(string url)
        {
            // Passing a null request makes the general overload issue a GET.
            return Do<object, TResponse>(url, null);
        }

        private async Task<TResponse> Do<TRequest, TResponse>(string url, TRequest request)
        {
            var client = new HttpClient();
            // The path is joined as a plain string, so "school/getall" is added directly after the
            // base. The base therefore needs its trailing slash.
            var uri = new Uri(_urlBase + url);
            HttpResponseMessage msg;

            try
            {
                // A null request selects GET. Any other value is serialised into a UTF-8 JSON body
                // and sent by POST.
                if (request == null)
                {
                    msg = await client.GetAsync(uri);
                }
                else
                {
                    var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8,
                                                    "application/json");
                    msg = await client.PostAsync(uri, content);
                }
            }
            catch (HttpRequestException e)
            {
                // The server could not be reached: callers show a WebException as no connection.
                throw new WebException(e.Message, e);
            }

            // An error status fails the call instead of its body being read as TResponse.
            msg.EnsureSuccessStatusCode();

            await msg.Content.ReadAsStringAsync();

            var responseStream = await msg.Content.ReadAsStreamAsync();

            // Deserialising runs off the calling thread.
            return await Task.Factory.StartNew(() => GetResponseFromStream<TResponse>(responseStream));
        }

        /// <summary>
        /// Disposing the readers also disposes the response stream, so each stream can be read only
        /// once.
        /// </summary>
        private TResponse GetResponseFromStream<TResponse>(Stream responseStream)
        {
            using (var reader = new StreamReader(responseStream))
            {
                using (JsonReader jsonReader = new JsonTextReader(reader))
                {
                    JsonSerializer serializer = JsonSerializer.Create();
                    return serializer.Deserialize<TResponse>(jsonReader);
                }
            }
        }

        public async Task<List<School>> GetSchools()
        {
            try
            {
                // Failures reach the caller unchanged, including the WebException raised when the
                // server cannot be reached.
                return await Do<List<School>>("school/getall");
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<RegistrationResult> Register(Registration registration)
        {
            try
            {
                return await Do<Registration, RegistrationResult>("user/register", registration);
            }
            catch (Exception e)
            {
                // Only a WebException, which Do raises when the request itself fails, maps to the
                // no-connection text. An error status from EnsureSuccessStatusCode arrives as
                // another exception type, and its own message is shown instead.
                string errMsg = e is WebException ? Mobile.Properties.Resources.ErrorNoConnection : e.Message;
                return new RegistrationResult { Success = false, Errors = new List<string> { errMsg } };
            }
        }

        public async Task<object> UpdateStatus(Status status)
        {
            try
            {
                return await Do<Status, object>("user/reportprogress", status);
            }
            catch (Exception)
            {
                // Any failure, including a lost connection, yields null. Callers cannot tell this
                // apart from a body that deserialises to null.
                return null;
            }
        }
    }
}
