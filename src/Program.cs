/*
 * Runs a local HTTP service that turns each posted JSON RequestModel into a call to a static
 * OneCertHelper method and answers with a JSON ReturnModel. Main serves requests one at a time in
 * an endless loop. Call picks the method by name, converts the param object to that method's
 * single parameter type and wraps any result that is not already a ReturnModel. An exception is
 * caught and its message is put into the answer, so every request gets a JSON reply.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;

namespace ZaldaTo
{
    internal static class Program
    {
        /// <summary>
        /// 本地证书服务：网页提交RequestModel，调用OneCertHelper的同名方法，返回ReturnModel
        /// </summary>
        /// <param name="args">监听地址，默认 http://127.0.0.1:18080/</param>
        public static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            // HttpListener requires the prefix to end with a slash.
            listener.Prefixes.Add(args.Length > 0 ? args[0] : "http://127.0.0.1:18080/");
            listener.Start();
            Console.WriteLine(listener.Prefixes.First());
            while (true)
            {
                // GetContext blocks until a request arrives, so a slow call holds up every later
                // request.
                HttpListenerContext context = listener.GetContext();
                // The body is decoded as UTF-8 whatever charset the request declares.
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(Call(body)));
                context.Response.ContentType = "application/json; charset=utf-8";
                // This header lets a page from any origin read the answer.
                context.Response.AddHeader("Access-Control-Allow-Origin", "*");
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// 按方法名调用OneCertHelper
        /// </summary>
        /// <param name="body">RequestModel的JSON</param>
        /// <returns></returns>
        private static ReturnModel Call(string body)
        {
            // When no method matches, this fresh model is returned unchanged.
            ReturnModel xmlResult = new ReturnModel();
            try
            {
                RequestModel request = JsonConvert.DeserializeObject<RequestModel>(body);
                // The first public method with the requested name and exactly one parameter is
                // used, so an overload with another parameter count is never reached.
                MethodInfo method = typeof(OneCertHelper).GetMethods().FirstOrDefault(m => m.Name == request.method && m.GetParameters().Length == 1);
                if (method != null)
                {
                    // A missing param becomes an empty object, and JToken maps the JSON fields
                    // onto the parameter class; for example, {"keyUsage":"32"} fills keyUsage.
                    object param = JToken.FromObject(request.param ?? new object()).ToObject(method.GetParameters()[0].ParameterType);
                    object result = method.Invoke(null, new object[] { param });
                    // A null result also becomes a new model with Status 1 and a null Result.
                    xmlResult = result as ReturnModel ?? new ReturnModel { Status = 1, ErrorCode = (int)SOF_ERROR.SOF_OK, Result = result };
                }
            }
            catch (Exception ex)
            {
                xmlResult.ErrorMsg = ex.Message;
            }
            return xmlResult;
        }
    }
}
