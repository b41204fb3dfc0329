/*
 * Session key whose identity is a random Guid made once per instance, so two keys are equal only
 * when they are the same object or share that Guid.
 */
using System;

namespace Lantedor.DeviceIntegration.Protocol.Common.Session
{
    public sealed class GuidSessionKey : ISessionKey, IEquatable<ISessionKey>
    {
        /// <summary>
        /// A fresh Guid for each instance makes every new key distinct from all earlier ones.
        /// </summary>
        readonly Guid m_key = Guid.NewGuid();

        public static bool operator ==(GuidSessionKey left, GuidSessionKey right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(GuidSessionKey left, GuidSessionKey right)
        {
            return !Equals(left, right);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            return ReferenceEquals(this, obj) || obj.GetType() == GetType() && Equals((GuidSessionKey)obj);
        }

        public bool Equals(ISessionKey other)
        {
            if (other is null)
            {
                return false;
            }

            // Any other ISessionKey implementation is unequal because the runtime types must match
            // before the Guids are compared.
            return ReferenceEquals(this, other) || other.GetType() == GetType() && Equals((GuidSessionKey)other);
        }

        /// <summary>
        /// Hashes the same Guid that equality compares, so equal keys always hash alike.
        /// </summary>
        public override int GetHashCode() => m_key.GetHashCode();

        public override string ToString()
        {
            return $"{{GuidSessionKey: {m_key}}}";
        }

        private bool Equals(GuidSessionKey other)
        {
            return m_key.Equals(other.m_key);
        }
    }
}
