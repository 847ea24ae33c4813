/*
 * Compares two SecureString secrets character by character by copying each into unmanaged memory.
 * Both copies are zeroed and freed before the method returns.
 */
namespace JaldeMex.Asb.Deployment.Configurator.Common
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security;

    /// <summary>
    /// Extensions for secrets held in a SecureString.
    /// </summary>
    public static class SecureStringExtensions
    {
        /// <summary>
        /// Compares the characters of two secrets; two null secrets are equal.
        /// </summary>
        public static bool EqualTo(this SecureString value, SecureString other)
        {
            if (value == null || other == null)
            {
                return value == other;
            }

            // Unequal lengths settle the answer without copying either secret out.
            if (value.Length != other.Length)
            {
                return false;
            }

            var valuePtr = IntPtr.Zero;
            var otherPtr = IntPtr.Zero;
            try
            {
                valuePtr = Marshal.SecureStringToGlobalAllocUnicode(value);
                otherPtr = Marshal.SecureStringToGlobalAllocUnicode(other);
                // Each UTF-16 character takes two bytes, so a length of 3 reads offsets 0, 2 and
                // 4. The loop stops at the first differing character.
                for (var offset = 0; offset < value.Length * 2; offset += 2)
                {
                    if (Marshal.ReadInt16(valuePtr, offset) != Marshal.ReadInt16(otherPtr, offset))
                    {
                        return false;
                    }
                }

                return true;
            }
            finally
            {
                // ZeroFree overwrites each copy with zeros before freeing it, so the plain text
                // doesn't stay in unmanaged memory.
                Marshal.ZeroFreeGlobalAllocUnicode(valuePtr);
                Marshal.ZeroFreeGlobalAllocUnicode(otherPtr);
            }
        }
    }
}
