/*
 * Holds a list of MAC addresses that can be saved to and loaded from an XML file with
 * XmlSerializer. Filling the store from a tn list or from a file replaces the array rather than
 * merging into it, and the array grows by one slot per added address. mac is null on a fresh
 * instance, so reset, load or the list overload must run before the single-address add.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using PD_X_DetSoft;
using System.IO;
using System.Windows.Forms;

namespace PD_X_DetSoft
{
    /// <summary>
    /// enthält alle TN, Tn die nicht mehr auf der Installation sind bleiben im Store erhalten
    /// Dient als Cache für eine schnellere Initialisierung
    /// </summary>
    [Serializable]
    public class tnStoreElement
    {
        public macAdresse[] mac;

        internal void reset()
        {
            mac = new macAdresse[0];
        }

        internal void add(macAdresse adr)
        {
            // Array.Resize copies into a new array one element longer on each call, so adding n
            // addresses performs n copies.
            Array.Resize(ref mac, mac.Length + 1);
            mac[mac.Length - 1] = adr;
        }
                  
        internal void add(List<tn> tnList)
        {
            // Clearing first means the store ends with exactly the addresses of tnList, in list
            // order.
            reset();
            for (int i = 0; i < tnList.Count; i++)
                add(tnList[i]._mac);
        } 

        internal bool load(string pfad)
        {
            // Reset happens before reading, so if the file is missing or unreadable the method
            // returns false with an empty store instead of the old contents.
            reset();
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(tnStoreElement));
                var fileStream = new FileStream(pfad, FileMode.Open);

                tnStoreElement load = (tnStoreElement)serializer.Deserialize(fileStream);

                for (int i = 0; i < load.mac.Length; i++)
                    add(load.mac[i]);

                fileStream.Dispose();
                return true;
            }
            catch
            {
                return false;
            }
        }

        internal bool save(string pfad)
        {
            try
            {             
                XmlSerializer serializer = new XmlSerializer(typeof(tnStoreElement));
                
                TextWriter textWriter = null;

                try
                {                                   
                    textWriter = new StreamWriter(pfad);

                    serializer.Serialize(textWriter, this);
                    serializer = null;                                                                       

                    textWriter.Dispose();

                    return true;
                }
                catch (Exception ex)
                {
                    // Write errors are shown to the user in a dialog before returning false;
                    // errors outside this block, such as creating the serializer, return false
                    // without a message.
                    MessageBox.Show(ex.Message, "Die TnList konnte nicht gespeichert werden.");
                    if (textWriter != null)
                        textWriter.Dispose();

                    return false;
                }
            }
            catch (Exception ex) { string exStr = ex.Message; }

            return false;
        }
    }
}
