/*
 * Turns a Token into a JSON object and back. Name is stored as plain text, and Value is encrypted
 * with Windows DPAPI for the current user and stored as Base64. Reading reverses this, but if a
 * value isn't valid Base64 or can't be decrypted, it returns the stored text unchanged, so
 * plain-text values still load. Encrypted values can only be read back under the same user
 * account.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace WatchLib
{
    public sealed class TokenJsonConverter : JsonConverter<Token>
    {
        /// <summary>
        /// Property names match case-insensitively and unknown ones are skipped; a missing property
        /// leaves its field null.
        /// </summary>
        public override Token Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.Null)
            {
                return null;
            }

            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException("Token JSON must be an object.");
            }

            string name = null;
            string value = null;

            // The object only completes at EndObject, and input that ends first falls through to
            // the exception below.
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.EndObject)
                {
                    return new Token
                    {
                        Name = name,
                        Value = value
                    };
                }

                if (reader.TokenType != JsonTokenType.PropertyName)
                {
                    throw new JsonException("Invalid token JSON.");
                }

                var propertyName = reader.GetString() ?? string.Empty;
                // Moves from the property name onto its value before that value is read.
                reader.Read();

                if (string.Equals(propertyName, nameof(Token.Name), StringComparison.OrdinalIgnoreCase))
                {
                    name = reader.TokenType == JsonTokenType.Null ? null : reader.GetString();
                }
                else if (string.Equals(propertyName, nameof(Token.Value), StringComparison.OrdinalIgnoreCase))
                {
                    value = ReadProtectedValue(ref reader);
                }
                else
                {
                    // Steps over the whole value, including nested objects or arrays, so the loop
                    // resumes at the next property name.
                    reader.Skip();
                }
            }

            throw new JsonException("Unexpected end of token JSON.");
        }

        public override void Write(Utf8JsonWriter writer, Token value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            writer.WriteString(nameof(Token.Name), value.Name);

            // A null Value is written as JSON null, which reads back as null and stays distinct
            // from an empty string.
            if (value.Value == null)
            {
                writer.WriteNull(nameof(Token.Value));
            }
            else
            {
                writer.WriteString(nameof(Token.Value), ProtectValue(value.Value));
            }

            writer.WriteEndObject();
        }

        private static string ReadProtectedValue(ref Utf8JsonReader reader)
        {
            if (reader.TokenType == JsonTokenType.Null)
            {
                return null;
            }

            var protectedValue = reader.GetString() ?? string.Empty;
            // An empty string comes back as empty without decrypting.
            if (string.IsNullOrEmpty(protectedValue))
            {
                return string.Empty;
            }

            try
            {
                var encryptedBytes = Convert.FromBase64String(protectedValue);
                var plaintextBytes = ProtectedData.Unprotect(encryptedBytes, null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(plaintextBytes);
            }
            catch (FormatException)
            {
                // Text that isn't Base64, such as "abc", is returned as-is.
                return protectedValue;
            }
            catch (CryptographicException)
            {
                // Valid Base64 that won't decrypt, for example one protected under another user,
                // comes back as the Base64 text itself.
                return protectedValue;
            }
        }

        /// <summary>
        /// Encrypts the UTF-8 bytes without extra entropy; Read undoes this only because it also
        /// passes null entropy and CurrentUser scope.
        /// </summary>
        private static string ProtectValue(string value)
        {
            var plaintextBytes = Encoding.UTF8.GetBytes(value);
            var encryptedBytes = ProtectedData.Protect(plaintextBytes, null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(encryptedBytes);
        }
    }
}
