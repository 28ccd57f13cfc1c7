/*
 * Describes one node of an XML tree for display: its text, a type string, a tooltip and a path
 * with an XPath query derived from it. The Path setter rewrites the incoming path once, and it
 * reads Type and Text, so both must be set before Path. Query is recomputed on each read from
 * Path, Type and Text. For attribute, text and CDATA nodes it turns the path into a predicate
 * form, and it falls back to the plain path when that rewrite throws. Only IsEnabled raises a
 * change notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace DataImporterDAO
{
    public class Node : INotifyPropertyChanged
    {
        #region Properties
        public string TextDisplayed { get { return string.Format("{0} \n     ({1})", TextTrimed, Path); } }
        /// <summary>
        /// Carriage returns, line feeds and tabs are deleted rather than turned into spaces, so
        /// "a\nb" becomes "ab".
        /// </summary>
        public string TextTrimed { get{ return Text.Replace("\r", string.Empty).Replace("\n", string.Empty).Replace("\t", string.Empty).Trim(); } }
        /// <summary>
        /// TooltipTemplate is a format string: {0} gets the trimmed text, {1} the translated type
        /// and {2} the path.
        /// </summary>
        public string Tooltip { get { return string.Format(TooltipTemplate, TextTrimed, TypeTranslated, Path); } }

        //interne.config.xmltreeview.Node_Tooltip
        public string TooltipTemplate { get; set; }

        public string Text { get; set; }
        public string Type { get; set; }
        public string TypeTranslated { get; set; }

        string _path;
        public string Path
        {
            get { return _path; }
            set
            {
                _path = value;

                // Only the last occurrence of the node's text is replaced; if Text is not in the
                // path, LastIndexOf gives -1 and Remove throws.
                if (Type == "Text" || Type == "CDATA")
                {
                    int lastIndexOf = _path.LastIndexOf(Text);

                    // Example: "#document/root/name/Bob" with Text "Bob" becomes
                    // "#document/root/name/text()", and the next step gives "/root/name/text()".
                    _path = _path.Remove(lastIndexOf, Text.Length).Insert(lastIndexOf, "text()");
                }

                //we delete #document 
                _path = _path.Replace("#document", " ").Trim();
            }
        }

        //XPath query
        public string Query
        {
            get
            {
                // Types other than AttributText, Text and CDATA return this empty string.
                string query = "";
                //on modifie le path 
                if (Type == "AttributText")
                {
                    //Sample : sample.xml[/sample/Level1/@Id=value]

                    //en cas d'échec, on garde le Path
                    try
                    {
                        query = Path;

                        var indexof = query.LastIndexOf('@');
                        // The step back points at the slash before '@'. With no '@' the index
                        // becomes -2, Remove throws and the catch keeps Path.
                        indexof--;

                        // An '@' right after the leading slash gives 0, so the path is returned
                        // unchanged.
                        if (indexof != 0)
                        {
                            //replace / par [
                            query = query.Remove(indexof, 1);
                            query = query.Insert(indexof, "[");

                            //replace "/" par "='"
                            var slashIndex = query.LastIndexOf('/');
                            query = query.Remove(slashIndex, 1);
                            query = query.Insert(slashIndex, "='");

                            // Trace: "/sample/Level1/@Id/value" becomes
                            // "/sample/Level1[@Id/value", then "/sample/Level1[@Id='value", and
                            // finally "/sample/Level1[@Id='value']".
                            query += "']";
                        }
                    }
                    catch
                    {
                        query = Path;
                    }

                }
                else if (Type == "Text" || Type == "CDATA")
                {
                    //Sample : sample.xml[/sample/Level1/Level2[text()=value]

                    //en cas d'échec, on garde le Path
                    try
                    {
                        query = Path;
                        string[] entries = query.Split('/');
                        // The last segment, "text()" as written by the Path setter, is dropped to
                        // get the element path; for example "/Change/Accounts/Account/Id/text()"
                        // becomes "/Change/Accounts/Account/Id".
                        var elementPath = string.Join("/", entries.Take(entries.Count() - 1));
                        var indexof = elementPath.LastIndexOf('/');

                        // The last slash before the element name becomes "[", which turns the
                        // final element into the start of a predicate on its parent.
                        if (indexof != 0)
                        {
                            //replace / par [
                            query = elementPath.Remove(indexof, 1);
                            query = query.Insert(indexof, "[");

                            //final = /Change/Accounts/Account[Id/text()='BANK1']
                            query = query + "/text()=" + (Text.Contains("'") ? "\"" + Text + "\"" : "'" + Text + "'") + "]";
                        }
                    }
                    catch 
                    {
                        query = Path;
                    }

                }
                return query;
            }
        }


        bool isEnabled;
        //isEnabled is true Node visible
        //False Disabled nodes
        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }
        #endregion

        #region INPC
        /// <summary>
        /// Multicast event for property change notifications.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies listeners that a property value has changed.
        /// </summary>
        /// <param name="propertyName">Name of the property used to notify listeners.</param>
        public virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged == null)
                return;
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Tools
        public override string ToString()
        {
            // Each call re-evaluates Query, so ToString also goes through the rewrite and its
            // fallback.
            return "Text: " + Text + " Type: " + Type + " Path: " + Path + " Query: " + Query;
        }
        #endregion
    }
}
