/*
 * Converts an object to and from a Base64 string of its BinaryFormatter bytes, so the object's
 * type must be serializable by BinaryFormatter. Both methods wrap any failure in a new Exception
 * that carries only the original message.
 */
using UnityEngine;
using ExitGames.Client.Photon;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace JumpBall.Master
{
    class SerializeUtil
    {
        public SerializeUtil()
        {
        }

        public static string getSerializeString<T>(T obj)
        {
            try
            {
                Stream stream = new MemoryStream();
                BinaryFormatter bFormatter = new BinaryFormatter();
                bFormatter.Serialize(stream, obj);
                // Rewinds the stream so that the bytes just written can be read back into the
                // buffer.
                stream.Position = 0;
                byte[] buffer = new byte[stream.Length];
                stream.Read(buffer, 0, buffer.Length);
                stream.Flush();
                stream.Close();
                return Convert.ToBase64String(buffer);
            }
            catch (Exception e)
            {
                throw new Exception("getSerializeString failed, message : " + e.Message);
            }
        }

        public static T deSerialize<T>(T obj,string str)
        {
            try
            {
                // obj is a value parameter, so overwriting it leaves the caller's variable
                // unchanged; only the return value carries the result.
                obj = default(T);
                IFormatter serializer = new BinaryFormatter();
                // A string that is not valid Base64 throws FormatException, which is then wrapped
                // below.
                byte[] bytes = Convert.FromBase64String(str);
                MemoryStream memStream = new MemoryStream(bytes);
                obj = (T)serializer.Deserialize(memStream);
                memStream.Flush();
                memStream.Close();
            }
            catch (Exception e)
            {
                throw new Exception("deSerialize failed, message : " + e.Message);
            }
            return obj;
        }
    }
}
