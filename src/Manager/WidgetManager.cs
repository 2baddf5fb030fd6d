/*
 * Builds a local HTML page that loads one remote script widget per ScreenDesign and writes it to a
 * file. GetWidgetHtmlFile joins a head from GetHtmlStringBegin, one block per design from
 * GetWidgetDiv and the closing tags from GetHtmlStringEnd, then writes the result to
 * widget_temp.html in the media directory. Each block carries the design's JSON settings plus a
 * JSON object of machine details such as auth token, IP and name. Values are escaped for each
 * place they land: URL, HTML attribute or script string.
 */
using Newtonsoft.Json;
using DorreZo.Models;
using DorreZo.Models.ResponseData;
using DorreZo.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;

namespace DorreZo.Manager
{
    public class WidgetManager
    {
        private static WidgetManager _instance;

        /// <summary>
        /// Built once per instance from the installation directory; GetHtmlStringBegin rewrites
        /// these fields in place.
        /// </summary>
        String widgetFontOpenSansRegular = System.IO.Path.Combine(FileUtils.Instance.AppInstallationDirectory.FullName, "fonts\\OpenSansRegular.ttf");
        String widgetFontOpenSansLight = System.IO.Path.Combine(FileUtils.Instance.AppInstallationDirectory.FullName, "fonts\\OpenSansLight.ttf");

        private string GetHtmlStringBegin()
        {
            if (widgetFontOpenSansRegular != null)
            {
                widgetFontOpenSansRegular = widgetFontOpenSansRegular.Replace("\\", "/");
            }
            if (widgetFontOpenSansLight != null)
            {
                widgetFontOpenSansLight = widgetFontOpenSansLight.Replace("\\", "/");
            }
            // Null or empty data gives an empty ScriptJson expression, so the page runs
            // JSON.stringify() with no argument. Otherwise the text must be valid JSON, since the
            // page parses it and stores it again as JSON text in a global LocalWidgetData.
            String localWidgetData = (String.IsNullOrEmpty(PlayerApp.Instance.LocalWidgetData) ? "" : PlayerApp.Instance.LocalWidgetData);
            return "<!DOCTYPE html> <html> " +
   "  <head> " +
   " <meta http-equiv='X-UA-Compatible' content='IE=edge,chrome=1'/> " +
   " <meta http-equiv='Content-Type' content='text/html; charset=utf-8'/> " +
   " <meta name='viewport' content='width = device - width, initial - scale = 1.0'>" +
  "   <style>" +
    "     @font-face {" +
      "       font-family: OpensansRegular;" +
      "       src: url(file:///" + widgetFontOpenSansRegular + ");" +
      "       }" +
    "     @font-face {" +
      "       font-family: OpensansLight;" +
      "       src: url(file:///" + widgetFontOpenSansLight + ");" +
      "       }" +
   "    body, html { font-family: OpensansRegular; - webkit-touch-callout: none;-webkit-user-select: none; - khtml-user-select: none; - moz-user-select: none; - ms-user-select: none; user-select: none;}" +
   "</style>" +
   "<script>" +
     "LocalWidgetData= JSON.stringify(" + ScriptJson(localWidgetData) + ") ;" +
   "</script>" +
" </head> <body>";
        }

        private string GetHtmlStringEnd()
        {
            return " </body></html>";
        }

        public static WidgetManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new WidgetManager();
                }

                return _instance;
            }
        }

        public string GetWidgetHtmlFile(List<DorreZo.Models.ResponseData.ScreenDesign> designs)
        {
            try
            {
                // The file name is fixed, so each call overwrites the previous page.
                String filePath = System.IO.Path.Combine(FileUtils.Instance.MediaDirectory.FullName, "widget_temp.html");

                int customerID = 0;
                int locationID = 0;

                StringBuilder sb = new StringBuilder();
                sb.Append(GetHtmlStringBegin());

                MachineLocation location = FileUtils.Instance.GetMachineLocation();
                // Customer and location stay 0 unless a location with CustomerID above 0 is found;
                // LocationID is then copied as is, even if it is 0.
                if(location != null && location.CustomerID > 0)
                {
                    customerID = location.CustomerID;
                    locationID = location.LocationID;
                }

                // An empty list still yields a page with the head and an empty body. Each design
                // gets its own settings object, always with empty ImageUrl and timezoneID and an
                // offset of 0.
                foreach (DorreZo.Models.ResponseData.ScreenDesign current in designs)
                {
                    DorreZo.Models.WidgetCustomSetting customSetting = new DorreZo.Models.WidgetCustomSetting();
                    customSetting.ImageUrl = "";
                    customSetting.authToken = MachineLocalPreferenceManager.Instance.AuthToken;
                    customSetting.customerID = customerID;
                    customSetting.datetimeOffset = 0;
                    customSetting.playerIP = NetworkUtils.MachineIP;
                    customSetting.playerName = MachineUtils.MachineName;
                    customSetting.timezoneID = "";
                    customSetting.locationID = locationID;

                    string customSettingsJson = Newtonsoft.Json.JsonConvert.SerializeObject(customSetting);

                    sb.Append(GetWidgetDiv(current.ContainerID, current.SubContainerID, current.WidgetTypeID, "", current.JsonString, customSettingsJson));
                }

                sb.Append(GetHtmlStringEnd());

                System.IO.File.WriteAllText(filePath, sb.ToString());

                return filePath;
            }
            catch(Exception ex)
            {
                Trace.WriteLine("Error in GetWidgetHtmlFile" + ex.Message);
                LogManager.Instance.Log("Error in GetWidgetHtmlFile" + ex.Message, LogManager.LogModule.ApplicationRunning);
            }
            // Any failure, including a null designs list, is logged and yields an empty string
            // instead of a path.
            return "";
        }

        /// <summary>
        /// containerId becomes the outer div id and a URL query value. randomElementId becomes the
        /// inner div id and the script's containerID data value. widgetType becomes the script path
        /// segment and part of the script element id.
        /// </summary>
        private string GetWidgetDiv(string containerId, string randomElementId, string widgetType, string style, string jsonSettings, string customSettings)
        {
            String widgetScriptUrl = @"https://www.widget-server.example/2/tpls/widget/wt___WIDGETTYPE__/widget.js?containerID=__CONTAINERID__&isRenderByURL=true";

            String widgetDiv = null;
            try
            {
                widgetDiv = "\r\n" +
                        "                        <div id='__CONTAINERID__' style='__STYLE__'>\r\n" +
                        "                        <div id='__RANDOMID__'></div>\r\n" +
                        "                        <script>\r\n" +
                        "                        (function(d, s, id) {\r\n" +
                        "                        var js, fjs = d.getElementsByTagName(s)[0];\r\n" +
                        "                        js = d.createElement(s);\r\n" +
                        "                        js.id = id;\r\n" +
                        "                        js.setAttribute('class', id);\r\n" +
                        "                        js.src = '__JSSRCMAIN__';\r\n" +
                        "                        js.dataset.containerID = '__RANDOMID__';\r\n" +
                        "                        js.dataset.sourceItem = __JSONSETTINGS__;\r\n" +
                        "                        js.dataset.customSettings = '__CUSTOMSETTINGS__';\r\n" +
                        "                        fjs.parentNode.insertBefore(js, fjs);\r\n" +
                        "                        })(document, 'script', 'widget___WIDGETTYPE__');\r\n" +
                        "                        </script>\r\n" +
                        "                        </div>\r\n" +
                        "                        ";


                // Each value is encoded for where it lands: the script's address, an HTML
                // attribute, or a quoted script string.
                widgetScriptUrl = widgetScriptUrl.Replace("__WIDGETTYPE__", Uri.EscapeDataString(widgetType ?? "")).Replace("__CONTAINERID__", Uri.EscapeDataString(containerId ?? ""));
                // The URL placeholders are filled before the URL is inserted, so the later div
                // replacements encode the same values differently. Example: widgetType 12 turns
                // wt___WIDGETTYPE__ into wt_12 and widget___WIDGETTYPE__ into widget_12.
                widgetDiv = widgetDiv.Replace("__JSSRCMAIN__", widgetScriptUrl);
                widgetDiv = widgetDiv.Replace("__CONTAINERID__", WebUtility.HtmlEncode(containerId));
                // style is inserted as given, without encoding; GetWidgetHtmlFile passes an empty
                // string.
                widgetDiv = widgetDiv.Replace("__STYLE__", style);
                // The attribute occurrence must be replaced first with HTML encoding; doing the
                // plain __RANDOMID__ replacement first would put script escaping into the
                // attribute.
                widgetDiv = widgetDiv.Replace("id='__RANDOMID__'", "id='" + WebUtility.HtmlEncode(randomElementId) + "'");
                widgetDiv = widgetDiv.Replace("__RANDOMID__", ScriptText(randomElementId));
                widgetDiv = widgetDiv.Replace("__WIDGETTYPE__", ScriptText(widgetType));
                // sourceItem becomes an expression rather than a quoted string: the page parses
                // the JSON, serializes it again and URI-encodes the result.
                widgetDiv = widgetDiv.Replace("__JSONSETTINGS__", "encodeURI(JSON.stringify(" + ScriptJson(jsonSettings) + "))");
                // The template wraps this value in single quotes, and ScriptText escapes any quote
                // in the value so that the string stays closed.
                widgetDiv = widgetDiv.Replace("__CUSTOMSETTINGS__", ScriptText(customSettings));
            }
            catch(Exception ex)
            {
                Trace.WriteLine("Error in preparing widget div" + ex.Message);
                LogManager.Instance.Log("Error in preparing widget div" + ex.Message, LogManager.LogModule.ApplicationRunning);
            }

            return widgetDiv;
        }

        /// <summary>
        /// The text escaped for use inside a quoted script string: quotes, markup characters and
        /// line breaks are escaped, so it can end neither the string nor the script element.
        /// </summary>
        private static string ScriptText(string value)
        {
            // Quoting with the same single quote the template uses makes ToString escape every
            // quote in the value.
            string quoted = JsonConvert.ToString(value ?? "", '\'', StringEscapeHandling.EscapeHtml);
            // Drops the two quote characters that ToString adds, leaving the escaped body for the
            // template's own quotes; null gives "''", which becomes an empty string.
            return quoted.Substring(1, quoted.Length - 2);
        }

        /// <summary>
        /// JSON text as a script expression that parses it, e.g. {"a":1} becomes
        /// JSON.parse("{\u0022a\u0022:1}"); empty text gives an empty expression.
        /// </summary>
        private static string ScriptJson(string json)
        {
            // The JSON is not checked here; invalid text fails only when the page runs JSON.parse.
            return String.IsNullOrWhiteSpace(json) ? "" : "JSON.parse(" + JsonConvert.ToString(json, '"', StringEscapeHandling.EscapeHtml) + ")";
        }
    }
}
