/*
 * Card draw game. CreateDeck fills deck with deckSize random values from 1 to cardRange, capping
 * copies of each value. DrawCard moves a random card into the hand and adds its value to
 * cardTotal. Going over maxTotal ends the round, and an empty deck is rebuilt with the hand
 * cleared.
 */
using UnityEngine;
using System.Collections.Generic;

public class UpgradeMinigame : MonoBehaviour {
    public bool drawCard;
    public int cardTotal = 0;
    public int cardRange = 10;
    public int deckSize = 40;
    public List<int> deck = new List<int>();
    public int maxTotal = 21;
    public List<int> cards = new List<int>();

    #region UpgradeMinigame variables
    void Start() {
        CreateDeck();
    }
    void CreateDeck() {
        if (cardRange > deckSize) {
            Debug.LogWarning("Card Range exceeds Deck Size! Limiting Card Range to Deck Size...");
            cardRange = deckSize;
        }

        deck.Clear();
        // i only advances when a card is added, so values already at their cap are redrawn.
        for (int i = 0; i < deckSize;) {
            int card = RandomCard();
            if (card != 0) {
                deck.Add(card);
                i++;
            }
        }
    }

    int RandomCard() {
        int cardsRemoved = 0;
        // The int overload excludes its maximum, so values run from 1 to cardRange.
        int random = Random.Range(1, cardRange + 1);

        for (int i = 0; i < deck.Count; i++) {
            if (deck[i] == random) {
                cardsRemoved++;

                // Caps each value at deckSize / cardRange copies, rounded up so the deck can always
                // be filled, e.g. 40 / 10 gives four of each value 1 to 10.
                if (cardsRemoved == (deckSize + cardRange - 1) / cardRange) {
                    return 0;
                }
            }
        }

        return random;
    }

    private void Update() {
        if (drawCard) {
            DrawCard();
            drawCard = false;
        }
    }
    public void DrawCard() {
        if (deck.Count == 0) {
            Debug.Log("Deck Empty! Restarting game...");
            CreateDeck();
            cardTotal = 0;
            cards.Clear();
        }

        int randomCard = Random.Range(0, deck.Count);
        cards.Add(deck[randomCard]);
        deck.RemoveAt(randomCard);
        cardTotal += cards[cards.Count - 1];

        // For example, a total of 18 that draws a 5 reaches 23, which is over 21, so the hand is
        // lost; reaching exactly 21 keeps the round going.
        if (cardTotal > maxTotal) {
            Debug.Log("Score: " + cardTotal + ". Cards drawn: " + cards.Count + ". Lost!");
            cardTotal = 0;
            cards.Clear();
        }
    }
    #endregion
}
