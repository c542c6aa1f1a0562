// Stand-in for the back end: the TLS certificate, made at every start. A small CA signs a leaf with
// SANs for every host in Hosts.All; the CA is written as PEM and is the trust anchor for clients
// (SSL_CERT_FILE=<pem>, curl --cacert <pem>).
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Server
{
    public static class Certificates
    {
        /// <summary>Makes the CA and the server certificate; writes the CA PEM to pemPath and returns the server certificate.</summary>
        public static X509Certificate2 Create(string pemPath)
        {
            var now = DateTimeOffset.UtcNow;

            using var caKey = RSA.Create(2048);
            var caRequest = new CertificateRequest("CN=altavel stand-in CA", caKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            caRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            caRequest.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
            caRequest.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(caRequest.PublicKey, false));
            var ca = caRequest.CreateSelfSigned(now.AddDays(-1), now.AddYears(5));

            var san = new SubjectAlternativeNameBuilder();
            foreach (var host in Hosts.All)
            {
                if (IPAddress.TryParse(host, out var ip)) san.AddIpAddress(ip);
                else san.AddDnsName(host);
            }

            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=" + Hosts.Portal, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            request.CertificateExtensions.Add(san.Build());
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            request.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(ca, true, false));
            var serial = RandomNumberGenerator.GetBytes(16);
            serial[0] &= 0x7f;
            using var signed = request.Create(ca, now.AddDays(-1), now.AddYears(2), serial);
            using var withKey = signed.CopyWithPrivateKey(key);

            // Kestrel on Linux wants a certificate loaded from PKCS#12 rather than an ephemeral key.
            var server = X509CertificateLoader.LoadPkcs12(withKey.Export(X509ContentType.Pfx), null);
            var caPem = ca.ExportCertificatePem();
            ca.Dispose();

            var dir = Path.GetDirectoryName(Path.GetFullPath(pemPath));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(pemPath, caPem + "\n");
            return server;
        }
    }
}
