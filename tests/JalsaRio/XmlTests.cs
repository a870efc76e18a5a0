/*
 * Checks XmlSignatureVerifier against a document signed here with an enveloped XML-DSig signature.
 * The key is a fresh RSA key whose public half is exported as PEM with BouncyCastle. The file also
 * checks the XElement attribute helpers: typed writes, and the fallbacks for empty, unparsable and
 * missing attributes.
 */
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Xml.Linq;
using JalsaRio;
using JalsaRio.ExtensionMethods;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Xunit;

namespace VentityTests.JalsaRio
{
    public class XmlTests
    {
        [Fact]
        public void SignatureOfASignedDocumentChecksAndATamperedOneFails()
        {
            using (var rsa = new RSACryptoServiceProvider(1024))
            {
                var doc = new XmlDocument();
                doc.LoadXml("<licence><user>someone</user></licence>");
                var signed = new SignedXml(doc) { SigningKey = rsa };
                // An empty URI references the whole document. The enveloped transform leaves the
                // Signature element out of the digest, so the signature can sit inside the signed
                // root.
                var reference = new Reference("");
                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                signed.AddReference(reference);
                signed.ComputeSignature();
                // GetXml builds the signature in another XmlDocument, so it must be imported
                // before it can be appended here.
                doc.DocumentElement.AppendChild(doc.ImportNode(signed.GetXml(), true));
                var path = Path.GetTempFileName();
                doc.Save(path);

                var pem = new StringWriter();
                // Only the public half is exported, which is all that verification needs.
                new PemWriter(pem).WriteObject(DotNetUtilities.GetRsaPublicKey(rsa.ExportParameters(false)));

                Assert.True(XmlSignatureVerifier.Verify(path, pem.ToString()));
                // Editing the signed text keeps the XML well-formed but changes the digest, so
                // verification must now fail.
                File.WriteAllText(path, File.ReadAllText(path).Replace("someone", "another"));
                Assert.False(XmlSignatureVerifier.Verify(path, pem.ToString()));
                // Text that is not a key must give false rather than throw.
                Assert.False(XmlSignatureVerifier.Verify(path, "not a key"));
            }
        }

        [Fact]
        public void AttributeHelpersWriteAndReadBackWithDefaults()
        {
            var elem = new XElement("item");
            elem.AddStringAttribute("name", "n");
            elem.AddStringAttribute("empty", "");
            elem.AddFloatAttribute("size", 1.5f);
            elem.AddIntegerAttribute("count", 7);
            elem.AddBooleanAttribute("on", true);
            elem.Add(new XAttribute("bad", "maybe"));

            Assert.Equal("n", elem.StringAttribute("name"));
            // An empty attribute reads back as null, not as an empty string.
            Assert.Null(elem.StringAttribute("empty"));
            Assert.Equal(1.5f, elem.FloatAttribute("size"));
            Assert.Equal(7, elem.IntegerAttribute("count"));
            // An unparsable value falls back to 0 for integers, and to false for the default-false
            // boolean.
            Assert.Equal(0, elem.IntegerAttribute("bad"));
            Assert.True(elem.BooleanAttributeDefaultFalse("on"));
            Assert.False(elem.BooleanAttributeDefaultFalse("bad"));
            // A missing attribute takes the default named by the method, or the one passed in.
            Assert.True(elem.BooleanAttributeDefaultTrue("missing"));
            Assert.False(elem.BooleanAttributeWithDefault("missing", false));
        }
    }
}
