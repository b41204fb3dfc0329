/*
 * Holds the settings needed to reach a device and gives it value semantics, so it can serve as a
 * dictionary key, for example in the legacy session container. Clone, Equals and GetHashCode all
 * cover the same nine properties, Path included, while Path alone is left out of data-contract
 * serialization.
 */
using System;
using System.Runtime.Serialization;
using System.Security;
using Lantedor.Serialization;

namespace Lantedor.DeviceIntegration.Protocol.Common
{
    [DataContract]
    [BackwardCompatibilityIgnore(true)]
    public class ConnectionParameters : ICloneable, IEquatable<ConnectionParameters>
    {
        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public SecureString Password { get; set; }

        [DataMember]
        public string HostAddress { get; set; }

        [DataMember]
        public ushort CommandPort { get; set; }

        /// <summary>
        /// Marked IgnoreDataMember, so it is lost in a serialization round trip even though it
        /// still takes part in Clone, Equals and GetHashCode.
        /// </summary>
        [IgnoreDataMember]
        public string Path { get; set; }

        [DataMember]
        public bool UseSecureConnection { get; set; }

        [DataMember]
        public bool AllowUnsecureConnection { get; set; }

        [DataMember]
        public AuthenticationScheme AuthScheme { get; set; }

        [DataMember]
        public CertificateSecurityOptions CertificateSecurityOptions { get; set; }

        /// <summary>
        /// Gives the password its own SecureString copy, so disposing one instance's password
        /// leaves the clone's usable; every other property is assigned as is.
        /// </summary>
        public virtual object Clone()
        {
            return new ConnectionParameters
            {
                Username = Username,
                Password = Password?.Copy(),
                HostAddress = HostAddress,
                CommandPort = CommandPort,
                Path = Path,
                UseSecureConnection = UseSecureConnection,
                AllowUnsecureConnection = AllowUnsecureConnection,
                AuthScheme = AuthScheme,
                CertificateSecurityOptions = CertificateSecurityOptions
            };
        }

        public bool Equals(ConnectionParameters other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Passwords are compared by the strings ToUnsecureString returns, because SecureString
            // does not compare by content; two null passwords count as equal.
            return string.Equals(Username, other.Username)
                   && Equals(Password?.ToUnsecureString(), other.Password?.ToUnsecureString())
                   && string.Equals(HostAddress, other.HostAddress)
                   && CommandPort == other.CommandPort
                   && string.Equals(Path, other.Path)
                   && UseSecureConnection == other.UseSecureConnection
                   && AllowUnsecureConnection == other.AllowUnsecureConnection
                   && AuthScheme == other.AuthScheme
                   && CertificateSecurityOptions == other.CertificateSecurityOptions;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The exact runtime types must match, so an instance of a derived class is never equal
            // to a plain ConnectionParameters with the same values.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((ConnectionParameters)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Each step multiplies by 397 and XORs in the next field, with overflow wrapping
                // inside unchecked; null strings count as 0, and the fields are the ones Equals
                // compares, so equal objects hash alike.
                var hashCode = (Username != null ? Username.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Password != null ? Password.ToUnsecureString().GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (HostAddress != null ? HostAddress.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ CommandPort.GetHashCode();
                hashCode = (hashCode * 397) ^ (Path != null ? Path.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ UseSecureConnection.GetHashCode();
                hashCode = (hashCode * 397) ^ AllowUnsecureConnection.GetHashCode();
                hashCode = (hashCode * 397) ^ (int)AuthScheme;
                hashCode = (hashCode * 397) ^ (int)CertificateSecurityOptions;
                return hashCode;
            }
        }
    }
}
