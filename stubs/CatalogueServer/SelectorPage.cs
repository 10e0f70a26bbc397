// Stand-in for the catalogue server and relay service, which cannot be had here.
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace CatalogueServer;

// The catalogue's system selector: lists the systems and posts the chosen code to the relay
// channel named by the BimId query parameter, then shows the add-in's reply.
internal static class SelectorPage
{
    public static string Render(CatalogueHost host, string language, string basePath)
    {
        var rows = new StringBuilder();
        foreach (var code in host.SystemCodes())
        {
            var system = ((JObject)JToken.Parse(host.GetSystemJson(code))).Properties().First().Value;
            var general = system["Attributes"]?["general"] as JObject;
            string Value(string id) => general?.Properties().Select(X => X.Value)
                .FirstOrDefault(X => string.Equals((string)X["ID"], id, StringComparison.OrdinalIgnoreCase))?["Value"]?[language]?.ToString();
            rows.Append($"<tr><td>{E(code)}</td><td>{E(Value("PIBNAME"))}</td><td>{E(Value("template_type"))}</td>"
                + $"<td><button data-code=\"{E(code)}\">Send to Revit</button></td></tr>\n");
        }

        return $$"""
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>Garriria catalogue</title></head>
<body>
<h1>Garriria catalogue</h1>
<p id="channel"></p>
<table border="1" cellpadding="4">
<tr><th>Code</th><th>Name</th><th>Type</th><th></th></tr>
{{rows}}</table>
<p id="status"></p>
<script>
const base = {{JValue.CreateString(basePath).ToString(Newtonsoft.Json.Formatting.None)}};
const params = new URLSearchParams(location.search);
const bimId = params.get('BimId');
const status = document.getElementById('status');
document.getElementById('channel').textContent = bimId
  ? 'Revit channel ' + bimId + (params.get('pluginversion') ? ', plug-in ' + params.get('pluginversion') : '')
  : 'No BimId given: open this page from Revit.';
for (const b of document.querySelectorAll('button[data-code]')) {
  b.disabled = !bimId;
  b.onclick = () => send(b.dataset.code);
}
async function send(code) {
  const channel = base + 'Relay/' + encodeURIComponent(bimId) + '/GypData/';
  status.textContent = 'Sending ' + code + '...';
  const sent = await fetch(channel + 'send', { method: 'POST', headers: { 'Content-Type': 'application/json' }, body: JSON.stringify({ code }) });
  if (!sent.ok) { status.textContent = 'Could not send ' + code + ': ' + sent.status + ' ' + await sent.text(); return; }
  const { dataKey } = await sent.json();
  status.textContent = 'Sent ' + code + ', waiting for Revit...';
  for (;;) {
    await new Promise(done => setTimeout(done, 1000));
    const answer = await fetch(channel + dataKey);
    if (answer.status === 204) continue;
    if (!answer.ok) { status.textContent = 'No reply for ' + code + ': ' + answer.status; return; }
    const reply = await answer.json();
    status.textContent = reply.ok ? 'Revit loaded ' + code + '.' : 'Revit could not load ' + code + ': ' + (reply.message || 'unknown error');
    return;
  }
}
</script>
</body>
</html>
""";
    }

    private static string E(string text) => WebUtility.HtmlEncode(text ?? "");
}
