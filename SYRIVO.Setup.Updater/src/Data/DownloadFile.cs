/*
 * Holds one downloadable file's location, priority, size and hash as a serializable data contract.
 * Each setter stores the value and then raises PropertyChanged through ModelBase. The property
 * name it reports is fetched from ResourceStrings by a numeric id, so every set also runs a string
 * lookup.
 */
using System;
using System.Runtime.Serialization;
using SYRIVO.Setup.Updater.Interfaces;

namespace SYRIVO.Setup.Updater.Data
{
    [Serializable]
    [DataContract]
    public class DownloadFile : ModelBase, IDownloadFile
    {
        private Uri _url;
        private int _priority;
        private int _size;
        private byte[] _hash;

        /// <summary>
        /// Takes all four values as given with no checks, so a null url or hash or a negative size
        /// is stored unchanged. No change notifications are raised, because the fields are written
        /// directly.
        /// </summary>
        public DownloadFile(Uri url, int priority, int size, byte[] hash)
        {
            _url = url;
            _priority = priority;
            _size = size;
            _hash = hash;
        }

        public DownloadFile()
        {
        }

        [DataMember]
        public Uri Url
        {
            get { return _url; }
            set
            {
                _url = value;
                OnPropertyChanged(ResourceStrings.ResolveString(-848443932));
            }
        }

        [DataMember]
        public int Priority
        {
            get { return _priority; }
            set
            {
                _priority = value;
                OnPropertyChanged(ResourceStrings.ResolveString(-848443922));
            }
        }

        [DataMember]
        public int Size
        {
            get { return _size; }
            set
            {
                _size = value;
                OnPropertyChanged(ResourceStrings.ResolveString(-848443907));
            }
        }

        [DataMember]
        public byte[] Hash
        {
            get { return _hash; }
            set
            {
                _hash = value;
                OnPropertyChanged(ResourceStrings.ResolveString(-848443960));
            }
        }
    }
}
