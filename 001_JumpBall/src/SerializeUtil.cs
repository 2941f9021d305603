/*
 * Converts any serializable object to a Base64 string with BinaryFormatter, and back. Encoding
 * serializes into a memory stream, rewinds it and copies its bytes out before Base64 encoding;
 * decoding runs the same path in reverse. Any failure in either step, including bad Base64 or a
 * type mismatch, is rethrown as a plain Exception that carries only the inner message.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;


public class SerializeUtil
{
    /// <summary>
    /// 对象序列化为字符串
    /// </summary>
    /// <typeparam name="T">序列化的对象</typeparam>
    /// <param name="obj">对象</param>
    /// <returns>序列化后的字符串</returns>
    public static string getSerializeString<T>(T obj)
    {
        try
        {
            // 创建一个内存流
            Stream memoryStream = new MemoryStream();
            // 创建一个二进制序列化格式化器
            BinaryFormatter binFormatter = new BinaryFormatter();
            // 将对象序列化到之前创建的内存流中
            binFormatter.Serialize(memoryStream, obj);
            // 设置当前流的位置为流的开始
            memoryStream.Position = 0;
            // 创建一个与缓冲区一样长的字节数组
            byte[] byteArray = new byte[memoryStream.Length];
            // 读取文件
            memoryStream.Read(byteArray, 0, byteArray.Length);
            // 系统将缓冲区的当前数据写入基础设备文件中 
            memoryStream.Flush();
            // 关闭文件
            memoryStream.Close();
            // 将这个字节数组转换成base64string
            return Convert.ToBase64String(byteArray);
        }
        catch (Exception e)
        {
            throw new Exception("getSerializeString failed, message : " + e.Message);
        }
    }
    /// <summary>
    /// 将字符串反序列化为对象
    /// </summary>
    /// <typeparam name="T">返序列化的对象</typeparam>
    /// <param name="obj">对象</param>
    /// <param name="str">字符串</param>
    /// <returns>返序列化后的对象</returns>
    public static T deSerialize<T>(T obj, string str)
    {
        try
        {
            // The incoming obj value is replaced; the argument only lets the compiler infer T.
            obj = default(T);
            IFormatter bf = new BinaryFormatter();
            var deArray = Convert.FromBase64String(str);
            MemoryStream de = new MemoryStream(deArray); //创建一个内存文件
            obj = (T)bf.Deserialize(de);            //反序列化
            de.Flush();                             //系统将缓冲区的当前数据写入基础设备文件中
            de.Close();                             //关闭文件
        }
        catch (Exception e)
        {
            throw new Exception("deSerialize failed, message : " + e.Message);
        }

        return obj;
    }
}
