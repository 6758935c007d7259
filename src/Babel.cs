/*
 * Loads user-interface text from a lang.xml file next to the executable and returns it by key. A
 * single shared instance is made on the first call to get. Its constructor reads the language
 * list, then fills the label and message tables for the requested code or for the file's default
 * language. Lbl and Msg both go through that instance, so the language given to the first get call
 * decides the text for the whole process.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace FaxSendUtility
{
    class Babel
    {
        public enum tTextGroup
        {
            Label,
            Message
        }

        private static Babel instance;
        /// <summary>
        /// langCode is used only when the instance is first created. Later calls ignore it and
        /// return the existing object.
        /// </summary>
        public static Babel get(string langCode=null)
        {
            if (instance == null)
            {
                instance = new Babel(langCode);
            }
            return instance;
        }

        public static string Lbl(string key)
        {
            return get().GetText(tTextGroup.Label, key);
        }

        public static string Msg(string key)
        {
            return get().GetText(tTextGroup.Message, key);
        }

        public string currentLang { get; private set; }
        public Dictionary<string,string> langList{ get; private set; }
        
        private XmlDocument doc;
        private Dictionary<string, string> labels;
        private Dictionary<string, string> messages;

        public Babel(string langCode=null)
        {
            doc = new XmlDocument();
            langList = new Dictionary<string, string>();
            labels = new Dictionary<string, string>();
            messages = new Dictionary<string, string>();

            string path = AppDomain.CurrentDomain.BaseDirectory;
            doc.Load(path + "/lang.xml");

            XmlNode node;
            XmlNodeList langNodes = doc.DocumentElement.SelectNodes("/lang/languages/language");
            foreach (XmlNode lang in langNodes)
            {
                // Entries are keyed by each language's code attribute. If a code appears twice,
                // the text of the last element wins.
                langList[lang.Attributes["code"].Value] = lang.InnerText;
            }

            // A null or empty code falls back to the text of the defaultlang element.
            if (langCode != null && langCode.Length > 0)
            {
                LoadLanguage(langCode);
            }
            else
            {
                node = doc.DocumentElement.SelectSingleNode("/lang/defaultlang");
                LoadLanguage(node.InnerText);
            }
        }

        /// <summary>
        /// Entries are merged into the existing tables rather than replacing them, so a key missing
        /// from the new language keeps its text from an earlier load. An unknown code matches no
        /// nodes and only changes currentLang.
        /// </summary>
        public void LoadLanguage(string code)
        {
            var path = String.Format("/lang/texts/{0}/labels/label", code);
            XmlNodeList labelNodes = doc.DocumentElement.SelectNodes(path);
            foreach (XmlNode node in labelNodes)
            {
                labels[node.Attributes["key"].Value] = node.InnerText;
            }

            path = String.Format("/lang/texts/{0}/messages/message", code);            
            XmlNodeList msgNodes = doc.DocumentElement.SelectNodes(path);
            foreach (XmlNode node in msgNodes)
            {
                messages[node.Attributes["key"].Value] = node.InnerText;
            }

            currentLang = code;
        }

        public string GetText(tTextGroup group, string key)
        {
            string text = null;
            switch (group)
            {
                case tTextGroup.Label:
                    labels.TryGetValue(key, out text);
                    break;
                case tTextGroup.Message:
                    messages.TryGetValue(key, out text);
                    break;
            }
            
            //if we haven't found the translation
            return (text != null) ? text : "Translate me!";
        }
    }
}
