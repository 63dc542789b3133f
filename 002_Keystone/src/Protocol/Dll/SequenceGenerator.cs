/*
 * Keeps a one-byte sequence counter that starts at zero, returns to zero on Reset, and wraps from
 * 255 to 0 on Increment.
 */
namespace Keystone.Protocol.Dll
{
    internal class SequenceGenerator : ISequenceGenerator
    {
        public SequenceGenerator()
        {
            this.Sequence = 0;
        }

        public byte Sequence { get; private set; }

        public virtual void Reset()
        {
            this.Sequence = 0;
        }

        public void Increment()
        {
            int increment = this.Sequence + 1;
            this.Sequence = (byte)increment;
        }
    }
}
