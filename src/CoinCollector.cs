/*
 * Animates a fixed set of coin copies flying between two scene objects, reachable through a static
 * Instance set in Awake. Awake clones the template coin until coinCount coins exist, hiding each
 * one. Fly activates this object and launches every coin from flyFrom toward flyTo, and disabling
 * the object hides them all again.
 */
using UnityEngine;
using System.Collections.Generic;

public class CoinCollector : MonoBehaviour {
  protected static CoinCollector instance;
  public static CoinCollector Instance { get { return instance; } }

  public FlyingCoin coinBase;
  public int coinCount = 10;

  public float xJitter = 0.5f;
  public float yJitter = 0.1f;

  public float minFlyDuration = 0.3f;
  public float maxFlyDuration = 0.9f;

  public float maxWaitAppear = 0.2f;

  public float maxWaitFly = 0.3f;

  public GameObject flyFrom;
  public GameObject flyTo;

  protected List<FlyingCoin> coins = new List<FlyingCoin>();

  public void Awake() {
    instance = this;

    coins.Add(coinBase);
    // The loop starts at one because the template itself is the first coin, so a coinCount of 10
    // gives nine clones.
    for (int i = 1; i < coinCount; ++i) {
      FlyingCoin instance = Object.Instantiate(coinBase);
      instance.transform.SetParent(coinBase.transform.parent);
      instance.transform.localScale = coinBase.transform.localScale;
      instance.transform.position = coinBase.transform.position;
      coins.Add(instance);
      instance.Hide();
    }

    coinBase.Hide();
  }

  public void Fly() {
    gameObject.SetActive(true);

    foreach (var coin in coins)
      coin.Fly(flyFrom.transform.position, flyTo.transform.position);
  }

	public void OnDisable() {
		Hide();
	}

  public void Hide() {
    foreach (var coin in coins)
      coin.Hide();
  }
}
