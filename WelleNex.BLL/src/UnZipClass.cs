/*
 * GZip-compresses DataSets into byte arrays and restores them. ConvertDataSetToZipBuffer wraps the
 * DataSet in a DataSetSurrogate, serializes it with BinaryFormatter and compresses the bytes with
 * Compress. The two Convert methods that take a buffer run the same steps in reverse through
 * Decompress. Decompress and ExtractBytesFromStream return null on any error, but the Convert
 * methods do not catch, so a bad buffer surfaces there as an exception.
 */
using System;
using CompressDataSet;
using System.IO.Compression;
using System.IO;
using System.Data;
using System.Runtime.Serialization.Formatters.Binary;

namespace WelleNex.BLL
{
    public static class UnZipClass
    {
        //解压
        public static Byte[] Decompress(Byte[] data)
        {
            try
            {
                MemoryStream ms = new MemoryStream(data);
                Stream stream = null;
                stream = new GZipStream(ms, CompressionMode.Decompress);
                byte[] bytes = null;
                // The compressed length serves as the read chunk size; the output grows chunk by
                // chunk regardless of its final size.
                bytes = ExtractBytesFromStream(stream, data.Length);
                return bytes;
            }
            catch
            {
                return null;
            }
        }

        //二进制流中的内容取出放到二进制数组中
        public static Byte[] ExtractBytesFromStream(Stream zipStream, int dataBlock)
        {
            // Reads until Read returns 0, enlarging the buffer by dataBlock + 1 each round to make
            // room for the next chunk, then trims it to the bytes actually read. For example, with
            // dataBlock 100 and 250 bytes available, reads of 100, 100, 50 and then 0 give a
            // 250-byte array. A dataBlock of 0 gives an empty array.
            try
            {
                Byte[] buffers = null;
                Int32 position = 0;
                while (true)
                {
                    Array.Resize(ref buffers, position + dataBlock + 1);
                    Int32 reads = zipStream.Read(buffers, position, dataBlock);
                    if (reads == 0)
                        break;
                    position += reads;
                }
                Array.Resize(ref buffers, position);
                return buffers;
            }
            catch
            {
                return null;
            }
        }
        //把压缩后的二进制还原成DataTable
        public static DataTable ConvertZipBufferToDataTable(Byte[] zipBuffer)
        {
            Byte[] buffer = Decompress(zipBuffer);
            BinaryFormatter binFormatter = new BinaryFormatter();
            DataSetSurrogate dss = binFormatter.Deserialize(new MemoryStream(buffer)) as DataSetSurrogate;
            DataSet tempDataSet = dss.ConvertToDataSet();
            // Only the first table is returned, so a DataSet with no tables throws here.
            DataTable tempDataTable = tempDataSet.Tables[0];
            return tempDataTable;
        }
        //把压缩后的二进制还原成DataSet
        public static DataSet ConvertZipBufferToDataSet(Byte[] zipBuffer)
        {
            Byte[] buffer = Decompress(zipBuffer);
            BinaryFormatter binFormatter = new BinaryFormatter();
            DataSetSurrogate dss = binFormatter.Deserialize(new MemoryStream(buffer)) as DataSetSurrogate;
            DataSet tempDataSet = dss.ConvertToDataSet();
            return tempDataSet;
        }

        //把dataset序列化
        public static Byte[] ConvertDataSetToZipBuffer(DataSet ds)
        {
            DataSetSurrogate dss = new DataSetSurrogate(ds);
            BinaryFormatter binFormatter = new BinaryFormatter();
            MemoryStream ms = new MemoryStream();
            binFormatter.Serialize(ms, dss);
            Byte[] bytes = ms.ToArray();
            return Compress(bytes);
        }
        //压缩
        public static byte[] Compress(byte[] data)
        {
            MemoryStream ms = new MemoryStream();
            Stream stream = null;
            // leaveOpen keeps ms usable after the GZipStream closes, and closing first is what
            // writes the final compressed bytes into ms.
            stream = new GZipStream(ms, CompressionMode.Compress, true);//true为参数指定是否让最后的结果留在内存 
            stream.Write(data, 0, data.Length);
            stream.Close();
            // The stream is rewound so the whole compressed result can be read back into a new
            // array.
            ms.Position = 0;
            byte[] bytes = new byte[ms.Length];
            ms.Read(bytes, 0, (int)ms.Length);
            return bytes;
        }
    }
}
