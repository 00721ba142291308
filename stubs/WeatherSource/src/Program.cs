// Stand-in for the outside weather service that the media server's collect plug-in (018) asks:
// an HTTP server answering GET <prefix><city code> with what its data file holds for that city
// ({"Current": {..}, "Forecast": [{..}]}, the fields of CurrentWeatherModel and WeatherModel),
// 404 for a city it does not hold. The file is read at each request.
//   mono WeatherSource.exe <data file> <prefix, e.g. http://10.77.0.2:6108/>
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace WeatherSource
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(args[1]);
            listener.Start();
            Console.WriteLine("Weather source on " + args[1]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string city = Uri.UnescapeDataString(context.Request.Url.AbsolutePath.Trim('/'));
                JToken weather = JObject.Parse(File.ReadAllText(args[0]))[city];
                Console.WriteLine("GET " + city + (weather == null ? ": none" : ""));
                context.Response.StatusCode = weather == null ? 404 : 200;
                byte[] body = Encoding.UTF8.GetBytes(weather == null ? "" : weather.ToString());
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
