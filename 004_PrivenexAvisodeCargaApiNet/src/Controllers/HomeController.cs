using Privenex.Afip.LoginV2;

using System.Web.Mvc;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Privenex.AvisodeCargaApiNet.Controllers
{
    public class HomeController : Controller
    {
        /// <summary>
        /// The trailing slash matters: with it, "api/Account/ValidLogin" resolves under this base
        /// address. Without it, the relative path would replace the last segment of the base.
        /// </summary>
        static string WebAPIURL = "http://localhost:44360/";


        public ActionResult Index()
        {
            return View();
        }



       

        /// <summary>
        /// Requests a token from the local API and returns it as plain content. A non-success
        /// status returns an empty string instead of an error.
        /// </summary>
        public async Task<ActionResult> Index2()
        {
            string tokenBased = string.Empty;
            using (var client = new HttpClient())
            {
                //Passing service base url  
                client.DefaultRequestHeaders.Clear();
                client.BaseAddress = new System.Uri(WebAPIURL);

                client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                //sending api request for generating token 
                //it requires username and password to generate token 
                HttpResponseMessage Res = await client.PostAsync("api/Account/ValidLogin", new StringContent(JsonConvert.SerializeObject(new ParamLogin { UserName = "admin", Password = "1234" }), System.Text.Encoding.UTF8, "application/json"));



                //Checking the response is successful or not which is sent using HttpClient  
                if (Res.IsSuccessStatusCode)
                {
                    //Storing the response details recieved from web api   
                    var Response = Res.Content.ReadAsStringAsync().Result;
                    //Deserializing the token recieved from web api  
                    tokenBased = JsonConvert.DeserializeObject<SetTokens>(Response).AccessToken;
                }
            }

            return Content(tokenBased);

        }

    }
}
