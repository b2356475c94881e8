/*
 * Saves an object graph to a file and reads it back with BinaryFormatter. Both directions attach
 * PreMergeToMergedDeserializationBinder for type binding.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace ModulesLibrary.utils
{
    public class BinarySerializer
    {
        public static T Load<T>(string filePath)
        {
            BinaryFormatter formatter = new BinaryFormatter();

            // FileMode.Open needs an existing file. The result is cast to T, which throws if the
            // stored type differs. Save overwrites any existing file through FileMode.Create.
            using (FileStream stream = new FileStream(filePath, FileMode.Open))
            {                
                formatter.Binder = new PreMergeToMergedDeserializationBinder();
                return (T)formatter.Deserialize(stream);
            }
        }

        public static void Save<T>(T obj, string filePath)
        {
            BinaryFormatter formatter = new BinaryFormatter();

            using (FileStream stream = new FileStream(filePath, FileMode.Create))
            {
                formatter.Binder = new PreMergeToMergedDeserializationBinder();
                formatter.Serialize(stream, obj);
            }            
        }
    }
}
