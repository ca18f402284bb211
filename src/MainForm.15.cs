/*
 * Reads settings from a plist-style loader XML, where each value sits in a string or array element
 * right after its named key, falling back to fixed defaults when a key is missing.
 */
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using System.Collections.Generic;

namespace MenuTester
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Only the first matching key is read; if there is none, the result is "QSR".
        /// </summary>
        private string GetUserControlTypeFromLoaderXml(XmlDocument document) {
            var ucNode = document.SelectSingleNode("//key[@name='userControlType']/string");
            return ucNode != null ? (string)ucNode.InnerText : "QSR";
        }

        /// <summary>
        /// Same lookup for posFunction, with "FL" as the fallback.
        /// </summary>
        private string GetPosFunctionFromLoaderXml(XmlDocument document) {
            var node = document.SelectSingleNode("//key[@name='posFunction']/string");
            return node != null ? (string)node.InnerText : "FL";
        }

        private List<string> GetSaleTypesFromLoaderXml(XmlDocument document) {
            List<string> types = new List<string>();

            var quickTypes = document.SelectNodes("//key[@name='saleTypeQuick']/array/string");
            var tableTypes = document.SelectNodes("//key[@name='saleTypeTable']/array/string");

            if (quickTypes != null) {
                foreach (dynamic type in quickTypes) {
                    types.Add((string)type.InnerText);
                }
            }

            // Table types go after the quick types, and only values not already in the list are
            // added, but repeats within the quick list stay: quick [A, A] plus table [A, B] gives
            // [A, A, B].
            if (tableTypes != null) {
                foreach (dynamic type in tableTypes) {
                    var typeVal = (string)type.InnerText;
                    if (!types.Contains(typeVal))
                        types.Add(typeVal);
                }
            }

            return types;
        }
    }
}
