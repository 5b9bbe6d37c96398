using MediaFoundation;
using MediaFoundation.Misc;
using System;

/// <summary>
/// Owns the buffer: Dispose unlocks it if locked and then releases it.
/// </summary>
internal sealed class MediaBufferLock : COMBase, System.IDisposable
    {
        public MediaBufferLock(MediaFoundation.IMFMediaBuffer a)
        {
            this.buffer2D = null;
            this.locked = false;

            this.buffer = a;
            this.buffer2D = a as IMF2DBuffer;
        }

        /// <summary>
        /// For 2D buffers the pitch comes from Lock2D and a and b are ignored. Otherwise the pitch
        /// is a. If a is negative, e starts at the last row, e.g. a -640, b 480 gives an offset of
        /// 306560.
        /// </summary>
        public int Lock(int a, int b, out System.IntPtr e, out int l)
        {
            int result = 0;
            e = System.IntPtr.Zero;
            l = 0;

            var isBufferNotNull = this.buffer2D != null;
            if (isBufferNotNull)
            {
                result = this.buffer2D.Lock2D(ref e, ref l);
            }
            else
            {
                result = this.buffer.Lock(out var intptr, out var num, out var num2);
                var hrIsSuccess = Succeeded(result);
                if (hrIsSuccess)
                {
                    l = a;
                    var aLessthanZero = a < 0;
                    if (aLessthanZero)
                    {
                        e = intptr + (-a) * (b - 1);
                    }
                    else
                    {
                        e = intptr;
                    }
                }
            }

            // Unlock acts only after a successful lock, so repeated Unlock calls do nothing.
            this.locked = Succeeded(result);
            return result;
        }

        public void Unlock()
        {
            if (this.locked)
            {
                bool isBufferNotNull = this.buffer2D != null;
                if (isBufferNotNull)
                {
                    this.buffer2D.Unlock2D();
                }
                else
                {
                    this.buffer.Unlock();
                }

                this.locked = false;
            }
        }

        public void Dispose()
        {
            this.Unlock();
            SafeRelease(this.buffer);
            this.buffer = null;
            this.buffer2D = null;
            System.GC.SuppressFinalize(this);
        }

        private IMFMediaBuffer buffer;

        private IMF2DBuffer buffer2D;

        private bool locked;
    }
