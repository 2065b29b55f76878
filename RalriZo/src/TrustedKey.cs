/*
 * Holds an RSA public key as an XML string in the RSAKeyValue layout that RSA.FromXmlString reads.
 */
namespace RalriZo {
    public static class TrustedKey {
        /// <summary>
        /// Only the modulus and exponent are present, with no private parameters, so this key can
        /// verify signatures but cannot create them.
        /// </summary>
        public const string Xml = "<RSAKeyValue><Modulus>pMhEj6dhUekHbTFwnFVkX/mFpopBieogZ4cZBHA5yNkTbj4YJ1/B2WtEaDrz6LDTsaxCp+MPUdvtVabKWJo7GdqkoaTYAxRjFZ1pE1DhgpagIeyLVgVLZqDMCY2mgCxa3bjiPyeg7D4xY38CsckP7nGSCUAB8rWUVKXYSXD48oufefaj4YER0wE5hkbRpg2UH4bcYb39y2W07ws5iEJg/B1peJK9T58hUrH7uPMqMGgzcGhxK1u4O9RQGNjK2r5cHYARWw4ofRdVj7pmpG1XPgz2HNrfIAXZhmW+rjSi0b1Nppv1FMqhbGDrICEmVsGmoatJpNfnIe2PCvdwLrxMJwyz5tWzI0ifuHUEfByOHBSMWX7M0OZ6i0Bd6HJEYmzJQ7T2LmjEZiCE31Xw5FilMQpnGQ//Shw66Y1qEHC99QvunWC4NNIkCU9WdmCBO98ljnrNBHexm4I4ELT0PTg2MMfUu54q6R2EhoA7QGbRrmL1T7XW+LWpUctQ1SMgnNiT</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
    }
}
