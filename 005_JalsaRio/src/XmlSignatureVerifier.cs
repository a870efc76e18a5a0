using System;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;

namespace JalsaRio
{
    public class XmlSignatureVerifier
    {
		//https://github.com/mono/mono/blob/master/mcs/class/System.Security/System.Security.Cryptography.Xml/SignedXml.cs
		private static RSACryptoServiceProvider PublicKeyToRsa(string pubKey)
		{
			using (TextReader publicKeyTextReader = new StringReader(pubKey))
			{
				// ReadObject must yield an RSA public key; any other PEM object makes this cast
				// throw, which Verify turns into a false result.
				RsaKeyParameters publicKeyParam = (RsaKeyParameters)new PemReader(publicKeyTextReader).ReadObject();
				RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
				//PARAMETERS FROM BOUNCYCASTLE LIBRARY
				RSAParameters rsaParameters = new RSAParameters
				{
					Modulus = publicKeyParam.Modulus.ToByteArrayUnsigned(),
				};
				// Both arrays are unsigned big-endian, as RSAParameters expects, so no sign byte
				// is left in front.
				rsaParameters.Exponent = publicKeyParam.Exponent.ToByteArrayUnsigned(); //[i.e.: AQAB]
				rsa.ImportParameters(rsaParameters);
				return rsa;
			}
		}

		//https://stackoverflow.com/questions/12147412/digitally-verify-xml-signature-in-richtextbox-using-public-key-in-c-sharp
		public static bool Verify(string xmlFilePath, string pubKey)
		{
			try
			{
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.PreserveWhitespace = false;
				// With no resolver, external entities and DTD references in the file are not
				// fetched while loading.
				xmlDocument.XmlResolver = null;
				xmlDocument.Load(xmlFilePath);

				// The key is parsed inside the try, so a malformed PEM string also ends as false
				// instead of an exception.
				using (RSA rsaOfPubKey = PublicKeyToRsa(pubKey))
				{
					// Create a new SignedXml object and pass it the XML document class.
					SignedXml signedXml = new SignedXml(xmlDocument);

					// Find the "Signature" node and create a new XmlNodeList object.
					XmlNodeList nodeList = xmlDocument.GetElementsByTagName("Signature");
					// The first match wins; an element written with a ds prefix is only found by
					// the second lookup.
					if (nodeList.Count < 1)
					{
						nodeList = xmlDocument.GetElementsByTagName("ds:Signature");
						if (nodeList.Count < 1)
						{
							return false;
						}
					}

					// Load the signature node.
					signedXml.LoadXml((XmlElement)nodeList[0]);

					// Check the signature and return the result.
					return signedXml.CheckSignature(rsaOfPubKey);
				}
			}
			catch (Exception)
			{
				// Missing files, bad XML, a bad key and a bad signature all end here, so callers
				// cannot tell them apart.
				return false;
			}
		}
    }
}
