/*
 * Keeps the latest value still waiting to be pushed to an external system for each order and
 * string key, and decides when the next attempt is due. A caller upserts values and polls TakeDue
 * or IsAttemptDue. It then reports each attempt with RecordFailure, which schedules a backoff or a
 * cooldown, or with RecordSuccess or RemoveIfRevision, which drop the entry. All state sits behind
 * one lock, including the lifetime counters, and readers get snapshot objects instead of the
 * mutable entries.
 */
using System;
using System.Collections.Generic;

namespace Plugin.Sdk.Services
{
    /// <summary>
    /// Thread-safe очередь отложенных попыток обновления внешних данных: последнее
    /// значение по ключу, задержки/служебный cooldown/потолок, а также счётчики попыток.
    /// </summary>
    public sealed class ExternalDataRetryQueue<TValue> where TValue : class
    {
        private readonly object _sync = new object();
        private readonly Dictionary<RetryKey, Entry> _entries = new Dictionary<RetryKey, Entry>();
        private readonly ExternalDataRetryPolicy _policy;
        private readonly Func<DateTime> _utcNow;
        /// <summary>
        /// Lifetime counters count every RecordFailure and RecordSuccess call, even for keys no
        /// longer queued, and Clear does not reset them.
        /// </summary>
        private long _attempts;
        private long _failures;
        private long _successes;
        private long _rejectedUpserts;

        public ExternalDataRetryQueue(ExternalDataRetryPolicy policy = null, Func<DateTime> utcNow = null)
        {
            _policy = policy ?? ExternalDataRetryPolicy.Default;
            _utcNow = utcNow ?? (() => DateTime.UtcNow);
        }

        public int Count { get { lock (_sync) { return _entries.Count; } } }
        public long AttemptsCount { get { lock (_sync) { return _attempts; } } }
        public long FailuresCount { get { lock (_sync) { return _failures; } } }
        public long SuccessesCount { get { lock (_sync) { return _successes; } } }
        public long RejectedUpsertsCount { get { lock (_sync) { return _rejectedUpserts; } } }

        public bool TryUpsert(Guid orderId, string key, TValue value, bool dataChanged = true)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            lock (_sync)
            {
                var retryKey = new RetryKey(orderId, key);
                // An existing key is updated in place and is never rejected, even at capacity. Its
                // attempt count and due time are kept, so a new value does not restart the backoff
                // schedule.
                if (_entries.TryGetValue(retryKey, out var entry))
                {
                    entry.Value = value;
                    // With dataChanged false the value is swapped without raising Revision, so a
                    // snapshot already handed out can still be removed by RemoveIfRevision.
                    if (dataChanged) entry.Revision++;
                    return true;
                }

                if (_entries.Count >= _policy.MaxEntries) { _rejectedUpserts++; return false; }
                _entries.Add(retryKey, new Entry(value, _utcNow()));
                return true;
            }
        }

        public bool TryGetPending(Guid orderId, string key, out ExternalDataRetryEntry<TValue> entry)
        {
            lock (_sync)
            {
                if (_entries.TryGetValue(new RetryKey(orderId, key), out var stored))
                {
                    entry = stored.ToSnapshot(orderId, key);
                    return true;
                }
            }

            entry = null; return false;
        }

        public bool IsAttemptDue(Guid orderId, string key)
        {
            lock (_sync) return _entries.TryGetValue(new RetryKey(orderId, key), out var entry) && entry.NextAttemptUtc <= _utcNow();
        }

        public bool TryBeginEditorFallback(Guid orderId, string key)
        {
            lock (_sync)
            {
                // One-shot per entry: only the first call returns true, and the flag clears only
                // when the entry is removed and added again.
                if (!_entries.TryGetValue(new RetryKey(orderId, key), out var entry) || entry.EditorFallbackRequested) return false;
                entry.EditorFallbackRequested = true;
                return true;
            }
        }

        public IReadOnlyList<ExternalDataRetryEntry<TValue>> TakeDue(int maxCount = 64)
        {
            lock (_sync)
            {
                var now = _utcNow();
                var result = new List<ExternalDataRetryEntry<TValue>>();
                // Due entries are returned but stay queued with their schedule unchanged, so each
                // must be reported through RecordFailure or RecordSuccess or it comes back on the
                // next call. Order follows dictionary enumeration.
                foreach (var item in _entries)
                {
                    if (item.Value.NextAttemptUtc > now) continue;
                    result.Add(item.Value.ToSnapshot(item.Key.OrderId, item.Key.Key));
                    // The limit is checked after adding, so a maxCount of zero or less still
                    // yields one due entry.
                    if (result.Count >= maxCount) break;
                }

                return result;
            }
        }

        public ExternalDataRetryFailure RecordFailure(Guid orderId, string key)
        {
            lock (_sync)
            {
                _attempts++; _failures++;
                // A key no longer queued still counts as a failure and gets an empty result with
                // no schedule.
                if (!_entries.TryGetValue(new RetryKey(orderId, key), out var entry)) return new ExternalDataRetryFailure(0, default, false);
                entry.Attempts++;
                // Example with Backoff [1s, 5s, 30s] and MaxAttemptsPerCycle 5: failures 1 to 3
                // wait 1s, 5s and 30s, and the fourth reuses the last step of 30s. The fifth
                // switches to Cooldown and resets the count, so the next cycle starts again at 1s.
                var cooldown = entry.Attempts >= _policy.MaxAttemptsPerCycle;
                TimeSpan delay;
                if (cooldown)
                {
                    delay = _policy.Cooldown;
                    entry.Attempts = 0;
                }
                else
                {
                    var index = Math.Min(entry.Attempts - 1, _policy.Backoff.Count - 1);
                    delay = _policy.Backoff[index];
                }

                entry.NextAttemptUtc = _utcNow() + delay;
                // On cooldown Attempts has already been reset, so the cycle maximum is reported
                // instead of zero.
                return new ExternalDataRetryFailure(cooldown ? _policy.MaxAttemptsPerCycle : entry.Attempts, entry.NextAttemptUtc, cooldown);
            }
        }

        public void RecordSuccess(Guid orderId, string key) { lock (_sync) { _attempts++; _successes++; _entries.Remove(new RetryKey(orderId, key)); } }

        public bool Remove(Guid orderId, string key) { lock (_sync) { return _entries.Remove(new RetryKey(orderId, key)); } }

        public bool RemoveIfRevision(Guid orderId, string key, long revision)
        {
            lock (_sync)
            {
                var retryKey = new RetryKey(orderId, key);
                // Example: an attempt took a snapshot at revision 3, then TryUpsert raised the
                // revision to 4; this call with 3 returns false and the newer value stays queued.
                return _entries.TryGetValue(retryKey, out var entry) && entry.Revision == revision && _entries.Remove(retryKey);
            }
        }

        public void Clear() { lock (_sync) _entries.Clear(); }

        private readonly struct RetryKey : IEquatable<RetryKey>
        {
            /// <summary>
            /// A null key is stored as empty, so null and "" name the same entry.
            /// </summary>
            public RetryKey(Guid orderId, string key) { OrderId = orderId; Key = key ?? string.Empty; }
            public Guid OrderId { get; }
            public string Key { get; }
            public bool Equals(RetryKey other) => OrderId == other.OrderId && string.Equals(Key, other.Key, StringComparison.Ordinal);
            public override bool Equals(object obj) => obj is RetryKey other && Equals(other);
            public override int GetHashCode() { unchecked { return OrderId.GetHashCode() * 397 ^ Key.GetHashCode(); } }
        }

        /// <summary>
        /// Mutable state that is touched only under the queue's lock. Callers see only
        /// ExternalDataRetryEntry snapshots, which leave out EditorFallbackRequested.
        /// </summary>
        private sealed class Entry
        {
            public Entry(TValue value, DateTime nextAttemptUtc) { Value = value; NextAttemptUtc = nextAttemptUtc; Revision = 1; }
            public TValue Value { get; set; }
            public int Attempts { get; set; }
            public long Revision { get; set; }
            public DateTime NextAttemptUtc { get; set; }
            public bool EditorFallbackRequested { get; set; }
            public ExternalDataRetryEntry<TValue> ToSnapshot(Guid orderId, string key) => new ExternalDataRetryEntry<TValue>(orderId, key, Value, Attempts, Revision, NextAttemptUtc);
        }
    }
}
