/*
 * Picks and applies the UI language for a request. CurrentLanguage takes the "culture" cookie
 * first, then the browser's first preferred language, then the default. SetLanguage replaces any
 * unsupported code with the default, sets the thread's UI and formatting cultures, and writes the
 * cookie again. The default is the first entry of the shared static AvailableLanguages list, "vi".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.Mvc;
using DrariLin.Core.Data;
using DrariLin.Core.Data.Entities;

namespace DrariLin.Core.Extensions
{
    public class LanguageMang
    {
        //Định nghĩa ngôn ngữ ở đây
        public static List<Languages> AvailableLanguages = new List<Languages>()
                                                            {
                                                                 new Languages(){LanguageFullName="Việt Nam", LanguageCultureName="vi"},
                                                                 new Languages(){LanguageFullName="English", LanguageCultureName="en"}
                                                            };

        /// <summary>
        /// Equals is an exact, case-sensitive comparison, so "vi" matches but "vi-VN" or "EN" do
        /// not.
        /// </summary>
        public static bool IsLanguageAvailable(string lang)
        {
            return AvailableLanguages.FirstOrDefault(a => a.LanguageCultureName.Equals(lang)) != null;
        }

        public static string GetDefaultLanguage()
        {
            // Uses the first list entry, which is "vi" here. Reordering the list changes the
            // default.
            return AvailableLanguages[0].LanguageCultureName;
        }

        public void SetLanguage(string lang)
        {
            try
            {
                if (!IsLanguageAvailable(lang))
                {
                    lang = GetDefaultLanguage();
                }

                CultureInfo ci = new CultureInfo(lang);
                Thread.CurrentThread.CurrentUICulture = ci;
                // The UI culture stays neutral ("en"), while CurrentCulture gets the specific
                // culture that CreateSpecificCulture derives from that name, for formatting.
                Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(ci.Name);

                HttpCookie cookie = new HttpCookie("culture", lang);

                // The cookie is rewritten on every call, and CurrentLanguage calls this method for
                // every request, so the one-year expiry restarts from the latest request.
                cookie.Expires = DateTime.Now.AddYears(1);
                HttpContext.Current.Response.Cookies.Add(cookie);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static Languages CurrentLanguage(HttpRequest request)
        {
            string lang = null;

            if (request.Cookies["culture"] != null)
            {
                lang = request.Cookies["culture"].Value;                
            }
            else
            {
                // Only the first Accept-Language entry is used, for example "en-US". It does not
                // exactly match "en", so SetLanguage falls back to "vi".
                String defaultLang = request.UserLanguages != null ? request.UserLanguages[0] : "";
                if (String.IsNullOrEmpty(defaultLang) == false)
                {
                    lang = defaultLang;
                }
                else
                {
                    lang = LanguageMang.GetDefaultLanguage();
                }
            }
            new LanguageMang().SetLanguage(lang);
            // The reassignment inside SetLanguage is local, so lang still holds the raw value
            // here. An unsupported value such as "en-US" finds nothing and falls back to First(),
            // which is the same "vi" that SetLanguage applied.
            var currentLanguage = AvailableLanguages.FirstOrDefault(l => l.LanguageCultureName == lang);
            if (currentLanguage == null)
            {
                currentLanguage = AvailableLanguages.First();

            }
            return currentLanguage;
        }
    }

    public class Languages
    {
        public string LanguageFullName { get; set; }
        public string LanguageCultureName { get; set; }
    }
}
