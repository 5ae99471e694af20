namespace PM.Utils {
    public static class FastHash {
        // 64-bit FNV-1a of the key's characters: the same key gives the same hash on every run
        public static string GenerateFastUniqueHash(string key) {
            ulong hash = 14695981039346656037UL;
            for (int i = 0; i < key.Length; i++) {
                hash ^= key[i];
                hash *= 1099511628211UL;
            }
            return hash.ToString("x16");
        }
    }
}
