/*
 * Defers building a value until Value is first read, then caches it. Every read, and the
 * IsValueCreated check, takes the same lock, so the factory runs under that lock and concurrent
 * readers wait for it to finish.
 */
namespace System
{
    public class Lazy<T>
    {
        private readonly object _locker = new object();
        private readonly Func<T> _valueFactory;
        private bool _created;
        private T _value;

        public Lazy(Func<T> valueFactory)
        {
            if (valueFactory == null)
            {
                throw new ArgumentNullException("valueFactory");
            }

            _valueFactory = valueFactory;
        }

        public bool IsValueCreated
        {
            get
            {
                bool isCreated;

                lock (_locker)
                {
                    isCreated = _created;
                }

                return isCreated;
            }
        }

        public T Value
        {
            get
            {
                T value;

                lock (_locker)
                {
                    if (!_created)
                    {
                        CreateValue();
                    }

                    value = _value;
                }

                return value;
            }
        }

        /// <summary>
        /// Runs with _locker held. If the factory throws, _created stays false and the next read of
        /// Value calls the factory again.
        /// </summary>
        private void CreateValue()
        {
            _value = _valueFactory();
            _created = true;
        }
    }
}
