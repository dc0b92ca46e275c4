/*
 * Identifies a PDF either by file path or by an in-memory byte array; each constructor sets only
 * one of the two. GetBytes and Hash read whichever is present, and bytes take precedence. Hash is
 * computed on first access and kept in _mHash. Equality and the hash code combine the path,
 * compared without case, with the byte array compared by reference.
 */
using System;
using System.IO;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.ExceptionHandling;

namespace Lornetec.PDF.Common
{
    public class PDFContentSource
    {
        public readonly string FilePath;
        public readonly byte[] Bytes;

        private string _mHash;

        public PDFContentSource(string filePath)
        {
            FilePath = filePath;
        }

        public PDFContentSource(byte[] bytes)
        {
            this.Bytes = bytes;
        }

        public bool HasFilePath => FilePath != null;

        public bool HasBytes => Bytes != null;

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj.GetType() != this.GetType())
            {
                return false;
            }
            return Equals((PDFContentSource) obj);
        }

        protected bool Equals(PDFContentSource other)
        {
            // Arrays use reference equality here. So two sources holding separate arrays with
            // identical contents are unequal, while paths "A.pdf" and "a.pdf" are equal.
            return string.Equals(FilePath, other.FilePath, StringComparison.OrdinalIgnoreCase)
                   && object.Equals(this.Bytes, other.Bytes);
        }
        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying by 397 mixes the two parts, and unchecked lets the product wrap. A
                // path-only source hashes to the path hash times 397; a bytes-only source hashes
                // to the array's reference hash.
                return ((FilePath != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(FilePath) : 0) * 397) ^ (Bytes != null ? Bytes.GetHashCode() : 0);
            }
        }
        
        public static bool operator ==(PDFContentSource left, PDFContentSource right)
        {
            // Static object.Equals handles null on either side before calling the override, so two
            // null references compare equal.
            return Equals(left, right);
        }
        
        public static bool operator !=(PDFContentSource left, PDFContentSource right)
        {
            return !Equals(left, right);
        }

        public byte[] GetBytes()
        {
            if (HasBytes)
            {
                Assert.That(Bytes != null, "Bytes != null");
                return this.Bytes;
            }

            Assert.That(FilePath != null, "FilePath != null");
            // The file is read again on every call; only Hash is cached.
            return IoTools.ReadAllBytes(FilePath);
        }

        /// <summary>
        /// Later accesses return the stored string without touching the file again.
        /// </summary>
        public string Hash => _mHash ?? (_mHash = CalculateHash());

        private string CalculateHash()
        {
            if (HasBytes)
            {
                return this.Bytes.GetHashFromBytes();
            } 
            // Missing directory, missing file and access-denied errors are wrapped in
            // LornetecIoException. Other IO errors pass through unwrapped.
            try
            {
                using (var fileStream = File.OpenRead(FilePath))
                {
                    return fileStream.GetHashFromByteStream();
                }
            }
            catch (DirectoryNotFoundException dnfe)
            {
                throw new LornetecIoException(dnfe);
            }
            catch (UnauthorizedAccessException uae)
            {
                throw new LornetecIoException(uae);
            }
            catch (System.IO.FileNotFoundException fne)
            {
                throw new LornetecIoException(fne);
            }
        }
    }
}
