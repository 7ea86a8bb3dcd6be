// Stand-in for the smart-card reader layer over Windows' winscard API: a card reader is a device
// these machines lack. The readers come from a plain text file named by the environment variable
// IXDALOR_CARD_READERS, one reader a line:
//     reader name|state|card kind|subject;subject...
// state: present, empty, inuse, unchanged or unknown; card kind: ciphersign, sign or any other word
// for a card of no known kind; subjects: the certificates on the card (none: they cannot be read).
// No variable or no file: no readers.
using System;
using System.IO;
using System.Linq;

namespace IXDALOR.Signature.WindScardWrapper
{
    public class StateOfReader
    {
        public uint EventState { get; set; }

        public string CardKind { get; set; }

        public string[] Certificates { get; set; }
    }

    public class WScWrapper
    {
        private string[][] readers = new string[0][];

        public void ObtainContext()
        {
            string path = Environment.GetEnvironmentVariable("IXDALOR_CARD_READERS");
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                readers = File.ReadAllLines(path)
                    .Where(line => line.Trim().Length > 0)
                    .Select(line => line.Split('|').Select(field => field.Trim()).ToArray())
                    .ToArray();
            }
        }

        public string[] ObtainCardsReaders()
        {
            return readers.Select(reader => reader[0]).ToArray();
        }

        public StateOfReader ObtainStateOfReader(string cardReader)
        {
            string[] reader = readers.First(r => r[0] == cardReader);
            return new StateOfReader
            {
                EventState = ParseState(Field(reader, 1)),
                CardKind = Field(reader, 2),
                Certificates = Field(reader, 3).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(subject => subject.Trim()).ToArray()
            };
        }

        public string[] ReadCertificatesOnCard(string cardReader, KnownCardsState cardState)
        {
            return ObtainStateOfReader(cardReader).Certificates;
        }

        private static string Field(string[] reader, int index)
        {
            return index < reader.Length ? reader[index] : string.Empty;
        }

        private static uint ParseState(string state)
        {
            switch (state.ToLower())
            {
                case "present":
                    return WinscardHelper.SCARD_STATE_CHANGED | WinscardHelper.SCARD_STATE_PRESENT;
                case "empty":
                    return WinscardHelper.SCARD_STATE_CHANGED | WinscardHelper.SCARD_STATE_EMPTY;
                case "inuse":
                    return WinscardHelper.SCARD_STATE_CHANGED | WinscardHelper.SCARD_STATE_INUSE;
                case "unknown":
                    return WinscardHelper.SCARD_STATE_CHANGED;
                default:
                    return 0;
            }
        }
    }
}
