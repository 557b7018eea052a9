/*
 * Copies the rest of a stream, from its current position, into a new byte array through an
 * in-memory buffer.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SelriVio.Client.ClientSide.Helper
{
    public static class ConvertTypeHelper
    {
        public static byte[] StreamToByteArray(Stream InputStream)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                InputStream.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
