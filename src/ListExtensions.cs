using System.Collections.Generic;

public static class ListExtensions {

    // Shuffles the list in place (Fisher-Yates) with the game's random numbers.
    public static void Shuffle<T>(this IList<T> list) {
        for (int i = list.Count - 1; i > 0; i--) {
            int j = Game.GetRandom(0, i + 1);
            T tmp = list[i];
            list[i] = list[j];
            list[j] = tmp;
        }
    }

}
