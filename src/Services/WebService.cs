using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.Connectivity;
using WelvaNia.Models.RestResponse;

namespace WelvaNia
{
    /// <summary>
    /// The backend's custom api calls; null stands for a network failure.
    /// </summary>
    public static class WebService
    {
        static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Posts obj as JSON to a path under App.AzureMobileAppUrl.
        /// </summary>
        public static Task<Rest_Response> PostData(object obj, string path)
        {
            var content = new StringContent(JsonConvert.SerializeObject(obj), Encoding.UTF8, "application/json");
            return SendAsync(() => client.PostAsync(App.AzureMobileAppUrl + path, content));
        }

        public static Task<Rest_Response> GetData(string path)
        {
            return SendAsync(() => client.GetAsync(App.AzureMobileAppUrl + path));
        }

        /// <summary>
        /// The JSON list at an absolute address, or null when it can't be had.
        /// </summary>
        public static async Task<List<T>> GetJsonData<T>(string url)
        {
            var response = await SendAsync(() => client.GetAsync(url));
            if (response == null || response.status_code != 200)
                return null;
            return JsonConvert.DeserializeObject<List<T>>(response.response_body);
        }

        static async Task<Rest_Response> SendAsync(Func<Task<HttpResponseMessage>> send)
        {
            if (!CrossConnectivity.Current.IsConnected)
                return null;
            try
            {
                using (var response = await send())
                    return new Rest_Response { status_code = (int)response.StatusCode, response_body = await response.Content.ReadAsStringAsync() };
            }
            catch (HttpRequestException)
            {
                return null;
            }
        }
    }
}
