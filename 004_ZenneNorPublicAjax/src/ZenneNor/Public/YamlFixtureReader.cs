/*
 * Reads YAML from a file or text whose root is a mapping. It returns, as a string dictionary, the
 * scalar key-value pairs nested under one named top-level key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using YamlDotNet.RepresentationModel;

namespace ZenneNor.Public
{
    public static class YamlFixtureReader
    {
        public static Dictionary<string, string> GetProps(FileInfo yamlFile, string keyName)
        {
            string msg;
            TextReader input = null;
            try
            {
                input = new StreamReader(yamlFile.FullName);
                return GetProps(input, keyName);
            }
            catch (Exception exception)
            {
                // Every exception lands here, YAML load errors from the TextReader overload
                // included, and each is reported as FileNotFoundException; the reader is disposed
                // in finally either way.
                msg = $"Yaml configuration file not found in filesystem: \r\n{yamlFile.FullName}";
                Logger.Warning(msg);
                throw new FileNotFoundException(msg, exception);
            }
            finally
            {
                input?.Dispose();
            }
        }

        public static Dictionary<string, string> GetProps(TextReader input, string keyName)
        {
            var stream = new YamlStream();

            // Load the stream
            try
            {
                stream.Load(input);
            }
            catch (Exception ex)
            {
                throw new Exception("error while loading yaml file", ex);
            }

            // Expects at least one document whose root is a mapping; other shapes throw from the
            // index or the cast.
            var mapping = (YamlMappingNode)stream.Documents[0].RootNode;

            var props = new Dictionary<string, string>();
            foreach (var entry in mapping.Children)
            {
                var entryKeyName = ((YamlScalarNode)entry.Key).Value;
                // Example: with keyName "db" and a root entry db: {user: a, url: b}, the result is
                // {user: a, url: b}; a missing key gives an empty dictionary.
                if (entryKeyName == keyName)
                {
                    var properties = (YamlMappingNode)entry.Value;
                    foreach (var child in properties.Children)
                    {
                        var key = ((YamlScalarNode)child.Key).Value;
                        var value = ((YamlScalarNode)child.Value).Value;
                        // Add throws on a repeated child key, and a non-scalar value fails the
                        // cast above.
                        props.Add(key, value);
                    }
                }
            }

            return props;
        }
    }
}
