/*
 * Finds the config file under the 64-bit Program Files folder, falling back to the x86 folder, and
 * reads the value attribute of the appSettings entry matched by nodeREG. An http URL is rewritten
 * to https and saved in place. An https URL, or any other value, is only logged. Each step appends
 * a timestamped line to one log file, and any failure logs the exception message and exits with
 * code 0.
 */
using System;
using System.IO;
using System.Xml.Linq;
using System.Xml.XPath;

namespace CRERegistrationURLUpdate
{
    class Program
    {
        static string pathREG = @"C:\Program Files\CRE.NET\";
        static string path86REG = @"C:\Program Files (x86)\CRE.NET\";
        static string filenameREG = @"CRE2004.exe.config";
        static string nodeREG = "//appSettings/add[@key='com.belmetix.registration']";
        /// <summary>
        /// Computed once when the class is initialised, so every line from one run lands in the
        /// same file. The relative name resolves against the current working directory.
        /// </summary>
        static string logPath = "Console.RegLog_" + DateTime.Now.ToFileTime() + ".txt";

        static void Main(string[] args)
        {
            string oURL = "";
            string fPath = "";

            WriteLog("*** CRE Registration URL Update ***");

            fPath = pathREG + filenameREG;
            if (File.Exists(fPath))
            {
                oURL = GetOldRegURL(fPath);
            }
            else
            {
                fPath = path86REG + filenameREG;
                if (File.Exists(fPath))
                {
                    oURL = GetOldRegURL(fPath);
                }
                else
                {
                    WriteLog("The file does not exist.");
                    Environment.Exit(0);
                }
            }

            // An empty value matches neither prefix and ends in the "Can't find" branch.
            if (oURL.StartsWith("http:"))
            {
            }
            else if (oURL.StartsWith("https:"))
            {
                WriteLog("The URL is already updated.");
                Environment.Exit(0);
            }
            else
            {
                WriteLog("Can't find the URL.");
                Environment.Exit(0);
            }

            // Reached only for values starting with "http:"; fPath is whichever file was found
            // above.
            WriteNewRegURL(fPath, oURL);
        }

        static string GetOldRegURL(string fPath)
        {
            string oURL = "";
            try
            {
                XDocument xdoc = XDocument.Load(fPath);
                // A missing element or value attribute throws NullReferenceException, which is
                // caught, logged and ends the run.
                oURL = xdoc.XPathSelectElement(nodeREG).Attribute("value").Value;
            }
            catch (Exception ex)
            {
                WriteLog(ex.Message);
                Environment.Exit(0);
            }
            return oURL;
        }

        static bool WriteNewRegURL(string fPath, string oURL)
        {
            try
            {
                string nURL = "";
                XDocument xdoc = XDocument.Load(fPath);
                XElement node = xdoc.XPathSelectElement(nodeREG);
                nURL = oURL.Insert(4, "s");
                node.SetAttributeValue("value", nURL);
                xdoc.Save(fPath);
                WriteLog("The URL is updated to " + nURL);
            }
            catch (Exception ex)
            {
                WriteLog(ex.Message);
                Environment.Exit(0);
            }
            return true;
        }

        static void WriteLog(string txt)
        {
            string logDate = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
            txt = logDate + "  " + txt;
            // Creates the log file on the first call and appends afterwards.
            File.AppendAllText(logPath, txt + Environment.NewLine);
        }
    }
}
