/*
 * Small enums for the program; DualiWrapperV2.Authentication switches on KeyType, turning A and B
 * into different mode bytes.
 */
namespace TestComData
{
    public class Enums
    {
        public enum ConnectionType
        {
            COM,
            USB
        }
        public enum DualiApplication
        {
            UNKNOWN = 0,
            POLLING = 101,
            PAPERLESS = 102
        }
        public enum EncodingType
        {
            ASCII,
            UNICODE
        }
        public enum KeyType
        {
            A,
            B
        }
    }
}
