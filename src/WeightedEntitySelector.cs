using System;
using System.Collections.Generic;

/// <summary>
/// Draws entities at random in proportion to their weights: AddItem adds one with its weight,
/// GetRandom draws one with the given random source, RemoveItem drops the entities that match.
/// </summary>
public class WeightedEntitySelector<T>
{
    public class WeightedObject
    {
        public T item;
        public int weight;

        public WeightedObject(T item, int weight)
        {
            this.item = item;
            this.weight = weight;
        }
    }

    private readonly List<WeightedObject> items = new List<WeightedObject>();

    public int Count => items.Count;

    public void AddItem(WeightedObject item)
    {
        items.Add(item);
    }

    public void RemoveItem(Predicate<T> match)
    {
        items.RemoveAll(weighted => match(weighted.item));
    }

    /// <summary>
    /// One entity, each with the chance weight / total weight; null when there is none to draw.
    /// </summary>
    public WeightedObject GetRandom(Random rand)
    {
        int total = 0;
        foreach (WeightedObject weighted in items)
        {
            total += weighted.weight;
        }

        int roll = rand.Next(total);
        foreach (WeightedObject weighted in items)
        {
            if (roll < weighted.weight)
            {
                return weighted;
            }
            roll -= weighted.weight;
        }
        return null;
    }
}
