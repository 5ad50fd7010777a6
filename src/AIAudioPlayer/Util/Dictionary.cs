/*
 * Saves and loads a string-to-int dictionary as XML by copying it into an array of key/value Item
 * objects, because XmlSerializer cannot handle Dictionary directly.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Xml.Serialization;

namespace AIAudioPlayer.Util
{
    public class Item {
        public string Key;
        public int Value;
    }
    public class MyDictionary {
        public Item[] Items;
    }

    public static class DictionarySerializer
    {
        /// <summary>
        /// Returns false instead of throwing on any exception, such as an unwritable path; an
        /// existing file is overwritten.
        /// </summary>
        public static bool Serialize(string filePath, Dictionary<string, int> dictionary)
        {
            try
            {

                var test = new MyDictionary();
                test.Items = dictionary.Select(kv => new Item()
                {
                    Key = kv.Key,
                    Value = kv.Value
                }).ToArray();
                XmlSerializer serializer = new XmlSerializer(typeof(MyDictionary));
                
                using (TextWriter writer = new StreamWriter(filePath))
                {
                    serializer.Serialize(writer, test);
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Any failure returns an empty dictionary rather than an exception: a missing file,
        /// malformed XML, a missing Items element, or a key that appears twice.
        /// </summary>
        public static Dictionary<string, int> Deserialize(string filePath)
        {
            try
            {
                var serializer = new XmlSerializer(typeof(MyDictionary));
                MyDictionary test;
                using (TextReader reader = new StreamReader(filePath))
                {
                    
                    test = (MyDictionary)serializer.Deserialize(reader);
                }

                return test.Items.ToDictionary(i => i.Key, i => i.Value);
            }
            catch (Exception ex)
            {
                return new Dictionary<string, int>();
            }
        }

    }
}
