using System;
using System.Security.Cryptography;
using UnityEngine;

namespace ZenteNix.Neon {
    /// <summary>
    /// This class represents an int whose value is protected in memory by a variant of one-time pad.
    /// Each value assignment replaces the pad with a new pad, as well as the value.
    /// 
    /// This class is designed to slow users down in a cheat engine like cheetah.
    /// It is NOT designed to be a heavy-duty encryption class.
    /// </summary>
    public class MemoryProtectedInt {
        /// <summary>
        /// The stored value is combined with two random pads, so the plain number never sits in one
        /// field and its in-memory bytes change on every write.
        /// </summary>
        object _xor1, _xor2;
        object _combined;
        readonly RandomNumberGenerator _rng = new RNGCryptoServiceProvider();

        public MemoryProtectedInt() {
            _xor1 = 0;
            _xor2 = 0;
            _combined = 0;
        }

        public int Value {
            get {
                // Reading returns combined ^ pad1 ^ pad2; because XOR cancels itself, this gives
                // back the value that was written.
                return _combined != null && _xor1 != null && _xor2 != null ? (int) _combined ^ (int) _xor1 ^ (int) _xor2 : 0;
            }
            set {
                var xor_part1 = GetRandomSecureInt();
                var xor_part2 = GetRandomSecureInt();
                var combined = value ^ xor_part1 ^ xor_part2;
                                
                _xor1 = xor_part1;
                _xor2 = xor_part2;
                _combined = combined;
            }
        }
        
        public object Serialize() {
            // Saved as the plain value; the pads are never written out.
            return (long) Value;
        }

        public void Deserialize(object serialized) {
            Value = (int) (long) serialized;
        }

        int GetRandomSecureInt() {
            byte[] bytes = new byte[4];
            _rng.GetBytes(bytes);
            
            return BitConverter.ToInt32(bytes, 0);
        }
    }
}
