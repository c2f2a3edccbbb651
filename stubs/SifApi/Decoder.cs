// Stand-in for the DNV.Sesam.Sif.Decoder part of the result file API, which no package registry
// serves. Only the factories that SINReadAndProcessing calls; it is not the real API.
using System.Collections.Generic;
using DNV.Sesam.SifApi.Core;

namespace DNV.Sesam.Sif.Decoder
{
    public class DataTypeTableLookUp<T> : IDataTypeTableLookUp<T>
    {
        public long Count { get; set; }
        public T FirstIndex { get; set; }
        public T SecndIndex { get; set; }
        public T ThirdIndex { get; set; }
    }

    public static class DataTypeTableLookUpFactory
    {
        public static IDataTypeTableLookUp<T> Create<T>(string dataTypeName, long count, T firstIndex, T secndIndex, T thirdIndex)
        {
            return new DataTypeTableLookUp<T>
            {
                Count = count,
                FirstIndex = firstIndex,
                SecndIndex = secndIndex,
                ThirdIndex = thirdIndex
            };
        }
    }

    public static class SifDataFactory
    {
        public static ISifData Create(string dataTypeName, double[] data)
        {
            return Create(dataTypeName, data, new List<string>());
        }

        public static ISifData Create(string dataTypeName, double[] data, List<string> text)
        {
            return new SifData { Data = data, TextList = text };
        }
    }
}
