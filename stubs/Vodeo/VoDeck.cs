// Stand-in for the maker's helper library (Vodeo), which can't be had: a deck of cards drawn
// in random order.
using System.Collections.Generic;

namespace Vodeo
{
    public class VoDeck<T>
    {
        private readonly List<T> cards;
        private readonly List<T> drawn = new List<T>();

        public VoDeck(int capacity)
        {
            cards = new List<T>(capacity);
        }

        public void Add(T card)
        {
            cards.Add(card);
        }

        /// <summary>
        /// Puts the drawn cards back and shuffles the whole deck.
        /// </summary>
        public void Shuffle()
        {
            cards.AddRange(drawn);
            drawn.Clear();
            cards.Shuffle();
        }

        /// <summary>
        /// Draws the top card; once every card was drawn, the deck is shuffled anew first.
        /// </summary>
        public T Draw()
        {
            if (cards.Count == 0)
            {
                Shuffle();
            }
            T card = cards[cards.Count - 1];
            cards.RemoveAt(cards.Count - 1);
            drawn.Add(card);
            return card;
        }
    }
}
