/*
 * Looks up the region for an IPv4 address by scanning a list of inclusive numeric ranges. The list
 * is built once, on first use of the class, from an embedded text resource. ToNumber turns both
 * the resource's addresses and the queried address into the same big-endian 32-bit number, so they
 * compare directly. Unparsable input and addresses outside every range both give an empty string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Utils
{
    /// <summary>
    /// IP 地址定位，数据为内嵌资源 IPData.txt：每行 起始IP、结束IP、地区
    /// </summary>
    public class IPLocation
    {
        /// <summary>
        /// If the resource is missing or any three-field line holds a bad address, the static
        /// initializer throws, and every later use of the class fails with a
        /// TypeInitializationException.
        /// </summary>
        private static readonly List<KeyValuePair<uint[], string>> ranges = LoadRanges();

        /// <summary>
        /// 返回 IPv4 地址所在的省市，如"广东省深圳市"、"北京市"；查不到时返回空串
        /// </summary>
        public static string IPLocateCity(string ip)
        {
            uint? value = ToNumber(ip);
            if (value == null)
                return "";
            // The scan is linear and the first matching range wins, so file order decides between
            // overlapping ranges.
            foreach (KeyValuePair<uint[], string> range in ranges)
            {
                if (value >= range.Key[0] && value <= range.Key[1])
                    return range.Value;
            }
            return "";
        }

        private static List<KeyValuePair<uint[], string>> LoadRanges()
        {
            List<KeyValuePair<uint[], string>> list = new List<KeyValuePair<uint[], string>>();
            using (Stream stream = typeof(IPLocation).Assembly.GetManifestResourceStream("Utils.IPData.txt"))
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Runs of spaces or tabs count as one separator, so a blank line, or a region
                    // name that itself contains a space, is silently skipped.
                    string[] parts = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 3)
                        list.Add(new KeyValuePair<uint[], string>(new uint[] { ToNumber(parts[0]).Value, ToNumber(parts[1]).Value }, parts[2]));
                }
            }
            return list;
        }

        private static uint? ToNumber(string ip)
        {
            // A null address is treated as empty, which splits into one part and returns null.
            string[] parts = (ip ?? "").Split('.');
            if (parts.Length != 4)
                return null;
            uint value = 0;
            foreach (string part in parts)
            {
                byte b;
                // Rejects empty parts such as in "1..2.3" and values above 255.
                if (!byte.TryParse(part, out b))
                    return null;
                value = (value << 8) | b;
            }
            return value;
        }
    }
}
