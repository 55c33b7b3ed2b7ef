/*
 * Turns the instance, including subclass members, into JSON and returns it as a stream.
 */
using System.IO;
using ELRIBEX.Components.Helpers;
using Newtonsoft.Json;
using System.IO;

namespace ELRIBEX.Components.Data
{
    public class StringStream
    {
        public Stream GetStream()
        {
            return Extensions.GetStreamFromString(JsonConvert.SerializeObject(this));
        }
    }
}
