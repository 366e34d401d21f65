/*
 * Turns a device event message into a category, an event name and a list of values, and tests
 * whether a received event matches an expected one. Category and name are upper-cased when parsed,
 * while values keep their case and are compared without regard to it.
 */
using CORIOdiscover.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CORIOdiscover.ViewModels
{
    public class CMEvent
    {
        public string Category { get; set; }
        public string EventName { get; set; }
        public List<string> Values { get; set; }

        public CMEvent(string category, string eventName)
        {
            Category = category;
            EventName = eventName;
            Values = new List<string>();
        }

        /// <summary>
        /// Appends rather than replaces, so repeated calls accumulate values.
        /// </summary>
        public void SetValue(string[] values)
        {
            for(int i=0;i<values.Length;i++)
            {
                Values.Add(values[i]);
            }
        }
        public bool IsMatch(CMEvent expectedEvent)
        {
            // Category and name compare exactly, so an expected event built with lower-case names
            // never matches a parsed one, and the value counts must also agree.
            if (expectedEvent.EventName == EventName && expectedEvent.Category == Category && expectedEvent.Values.Count==Values.Count)
            { 
                for (int i = 0; i < expectedEvent.Values.Count; i++)
                {
                    if (expectedEvent.Values[i].ToUpperInvariant() != Values[i].ToUpperInvariant())
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        public static CMEvent FromEventMessage(String eventMessage)
        {
            // For "!Event,Input,Connected,1\r\n", the text handed to SplitCSV is
            // "Input,Connected,1", and its first two fields become the category and the name.
            String[] splitEvent = eventMessage.Replace("\r\n","").Trim().Replace("!Event","").TrimStart(',').SplitCSV();


            var cat = splitEvent[0] == null ? "" : splitEvent[0].ToUpperInvariant().Trim();
            var name = splitEvent[1] == null ? "" : splitEvent[1].ToUpperInvariant().Trim();
            CMEvent returnVal = new CMEvent(cat,name);
            

            if (splitEvent.Length > 2)
            {
                returnVal.SetValue(splitEvent.Skip(2).ToArray());
            }

            return returnVal;
        }
    }
}
