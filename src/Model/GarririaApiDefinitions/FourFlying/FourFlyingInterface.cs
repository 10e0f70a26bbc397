/*
 * Fetches a system description and an access token over HTTP, using URLs from the currently
 * selected database configuration. GetSystem puts the trimmed, URL-encoded code and the given
 * token into the database's system URL template. It reads the whole response body and hands it to
 * the JSON visitor; if that fails, it reads the body as an error object, logs it and throws.
 * GetToken reads the token URL and returns the token field of the response. Both methods block on
 * the HTTP call and throw InvalidOperationException when no database is selected.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;

using Garriria.RevitPlugin.Configuration.PluginConfiguration;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Garriria.RevitPlugin.Model.GarririaApiDefinitions.FourFlying
{
	internal class FourFlyingInterface : IFourFlyingInterface
	{
		public ISystem4FL GetSystem(string code, string token, ProjectInformation projectInformation)
		{
			// Only the part before the first '&' is kept, so "ABC&x=1" becomes "ABC" before it is
			// placed in the URL.
			if (code.Contains("&"))
			{
				var endCodeIndex = code.IndexOf('&');
				code = code.Substring(0, endCodeIndex);
			}

			HttpClient httpClient = new HttpClient(new HttpClientHandler()
			{
				ClientCertificateOptions = ClientCertificateOption.Manual
			});

			var db = ServiceLocator.Instance.GetInstance<IGarririaConfigurationProvider>().GetSelectedDatabase();
			if (db == null)
			{
				throw new InvalidOperationException($"Database not yet selected");
			}
			// UrlEncode turns spaces into '+', and the Replace turns those into "%20", so "A B" is
			// sent as "A%20B"; the template decides where the code and the token appear.
			using (StreamReader stream = new StreamReader(httpClient.GetStreamAsync(string.Format(db.DatabaseSystemUrl, WebUtility.UrlEncode(code).Replace("+", "%20"), token)).Result))
			{
				var json = stream.ReadToEnd();

				var logger = ServiceLocator.Instance.Resolve<Serilog.ILogger>();

				try
				{
					// VisitSystem returns null for a non-object or empty root, so GetSystem can
					// return null without entering the catch.
					return JToken.Parse(json).VisitSystem();
				}
				catch (Exception)
				{
					// The inner catch also catches the exception thrown just below it, so that
					// message is logged twice before it is rethrown; if the body is not an error
					// object, the deserialization exception is rethrown instead, and the original
					// parse exception is dropped.
					try
					{
						var errorJson = JsonConvert.DeserializeObject<JsonError>(json);
						logger.Debug("Error on download : " + errorJson.error_description + " : Code : " + code);
						throw new Exception("Error on download : " + errorJson.error_description + " : Code : " + code);
                    }
					catch (Exception ex)
					{
						logger.Debug(ex.Message);
						throw;
                    }
				}
			}
		}

		public string GetToken()
		{
			HttpClient httpClient = new HttpClient(new HttpClientHandler()
			{
				ClientCertificateOptions = ClientCertificateOption.Manual
			});
			var db = ServiceLocator.Instance.GetInstance<IGarririaConfigurationProvider>().GetSelectedDatabase();
			if (db == null)
			{
				throw new InvalidOperationException($"Database not yet selected");
			}
			using (StreamReader stream = new StreamReader(httpClient.GetStreamAsync(db.TokenUrl).Result))
			{
				// The en-US culture fixes how numbers and dates are read, and Required.Always
				// makes the call throw when the body has no "token".
				var tokenContract = JsonConvert.DeserializeObject<FourFlyingTokenContract>(stream.ReadToEnd(), new JsonSerializerSettings()
				{
					Culture = new CultureInfo("en-US")
				});
				return tokenContract.Token;
			}
		}

		public class JsonError
		{
			public int error { get; set; }
			public string error_description { get; set; }
		}


	}
}
