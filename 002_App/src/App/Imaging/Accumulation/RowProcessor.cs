/*
 * Base for row handlers that receive data from a file into a buffer. Every subclass must supply
 * the byte overload; the other two do nothing unless overridden.
 */
namespace App.Imaging.Accumulation {
    using ImageGear.Core;
    using ToolkitModules;

    internal abstract class RowProcessor {
        public abstract void Process(FileHandle file, byte[] buffer, int offset, int length);

        public RowProcessor() {
        }

        public virtual void Process(FileHandle file, short[] buffer,
                               int offset, int length) {
            // not implemented by default
        }

        public virtual void ProcessWithOffset(FileHandle file, byte[] buffer, int index,
                                 int length, int offset) {
            // not implemented by default
        }
    }
}
