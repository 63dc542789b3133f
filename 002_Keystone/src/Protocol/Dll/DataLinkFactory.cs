using Keystone.Protocol.Phl;

namespace Keystone.Protocol.Dll
{
    /// <summary>
    /// Builds the data link over a media: parser, timer, physical layer, CRC and the two sequence
    /// generators, starting in the basic state. The media is not opened here.
    /// </summary>
    internal static class DataLinkFactory
    {
        public static IDataLink GetDataLink(IPhysicalMedia media, int timeout)
        {
            IPhysical physical = new KmpPhysical(media, new ParserStm(), new TimeoutTimer());
            IDataLink dataLink = new DataLinkController(physical, new CrcCcitt(), new SequenceGenerator(), new SequenceGenerator(), new BasicDataLink());
            dataLink.Timeout = timeout;
            return dataLink;
        }
    }
}
