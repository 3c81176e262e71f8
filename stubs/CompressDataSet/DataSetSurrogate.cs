// Stand-in for CompressDataSet.DataSetSurrogate, an outside library that no registry serves: a
// serializable carrier of a DataSet (kept as XML with its schema) that UnZipClass and the POS web
// services pass through BinaryFormatter.
using System;
using System.Data;
using System.IO;

namespace CompressDataSet
{
    [Serializable]
    public class DataSetSurrogate
    {
        private readonly string xml;

        public DataSetSurrogate(DataSet ds)
        {
            var writer = new StringWriter();
            ds.WriteXml(writer, XmlWriteMode.WriteSchema);
            xml = writer.ToString();
        }

        public DataSet ConvertToDataSet()
        {
            var ds = new DataSet();
            ds.ReadXml(new StringReader(xml), XmlReadMode.ReadSchema);
            return ds;
        }
    }
}
