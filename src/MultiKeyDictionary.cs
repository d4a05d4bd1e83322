using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Two-level dictionary keyed by key1, then key2. The inherited single-key members stay available.
/// </summary>
public class MultiKeyDictionary<K1, K2, V>
    : Dictionary<K1, Dictionary<K2, V>> {
    //Constructor
    public MultiKeyDictionary() { }

    public V this[K1 key1, K2 key2] {
        get {
            // Missing keys throw AccessViolationException here, not KeyNotFoundException.
            if (!this.ContainsKey(key1) || !this[key1].ContainsKey(key2))
                throw new System.AccessViolationException();
            return this[key1][key2];
        }
        set {
            //If this dictionary contains an array with the first key, then we'll reference that array.  Otherwise, we'll create a new array.
            if (!this.ContainsKey(key1))
                this[key1] = new Dictionary<K2, V>();

            //Set the value of the array using the second key.  If it exists, this will override based on the last one provided.
            this[key1][key2] = value;
        }
    }

    /// <summary>
    /// Unlike Dictionary.Add, an existing key pair is overwritten rather than throwing.
    /// </summary>
    public void Add(K1 key1, K2 key2, V value) {
        if (!this.ContainsKey(key1))
            this[key1] = new Dictionary<K2, V>();

        this[key1][key2] = value;
    }

    public bool ContainsKey(K1 key1, K2 key2) {
        return this.ContainsKey(key1) && this[key1].ContainsKey(key2);
    }

    ///summary
    ///Returns an IEnumerable for all of the values stored in this Dictionary (read-only)
    ///summary
    public IEnumerable<V> Values {
        get {
            //Base is the Dictionary<K1, Dictionary<K2, V>> class we are inheriting from.
            //Values returns IEnumerable<Dictionary<K2, V>>

            //We then use SelectMany, which flattens an IEnumberable sequence into another using the provided funcs, this returns IEnumerable<V>
            return base.Values.SelectMany(
                  baseDict => baseDict.Keys,
                  (baseDict, baseKey) => baseDict[baseKey]
                  );
        }
    }

}

/// <summary>
/// Three-key version that nests the two-key dictionary under key1.
/// </summary>
public class MultiKeyDictionary<K1, K2, K3, V>
    : Dictionary<K1, MultiKeyDictionary<K2, K3, V>> {
    //Constructor
    public MultiKeyDictionary() { }

    public V this[K1 key1, K2 key2, K3 key3] {
        get {
            // A missing key1 returns default(V), but a missing key2 or key3 still throws, from the
            // inner indexer.
            if (this.ContainsKey(key1))
                return this[key1][key2, key3];
            else
                return default(V);
        }
        set {
            if (!this.ContainsKey(key1))
                this[key1] = new MultiKeyDictionary<K2, K3, V>();

            this[key1][key2, key3] = value;
        }
    }

    public void Add(K1 key1, K2 key2, K3 key3, V value) {
        if (!this.ContainsKey(key1))
            this[key1] = new MultiKeyDictionary<K2, K3, V>();

        this[key1][key2, key3] = value;
    }

    public bool ContainsKey(K1 key1, K2 key2, K3 key3) {
        return this.ContainsKey(key1) && this[key1].ContainsKey(key2, key3);
    }
}
