/*
 * Tests CoinCollector, which keeps a pool of FlyingCoin objects under itself and, on Fly, sends
 * them from flyFrom to flyTo. Build places the two ends at distinct points on a canvas. It gives
 * the collector one FlyingCoin child as coinBase and sets coinCount to 5.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class CoinCollectorTests : GameTest
{
    CoinCollector collector;
    GameObject to;

    FlyingCoin[] Coins()
    {
        // Includes inactive children, so hidden pool coins are counted.
        return collector.GetComponentsInChildren<FlyingCoin>(true);
    }

    void Build()
    {
        Engine.LoadScene(() =>
        {
            GameObject canvas = Make("Canvas", null);
            GameObject from = Make("SummaryIcon", canvas);
            from.transform.position = new Vector3(100, 200, 0);
            to = Make("CreditText", canvas);
            to.transform.position = new Vector3(500, 900, 0);
            GameObject collectorObj = Make("CoinCollector", canvas);
            GameObject coin = Make("FlyingCoin", collectorObj, typeof(FlyingCoin));
            collector = collectorObj.AddComponent<CoinCollector>();
            collector.coinBase = coin.GetComponent<FlyingCoin>();
            collector.coinCount = 5;
            collector.flyFrom = from;
            collector.flyTo = to;
        });
    }

    [Fact]
    public void PoolOfCoinCountHiddenCoins()
    {
        Build();

        FlyingCoin[] coins = Coins();
        Assert.Equal(5, coins.Length);
        Assert.All(coins, c => Assert.False(c.gameObject.activeSelf));
        Assert.Empty(errors);
    }

    [Fact]
    public void FlyBringsEveryCoinToFlyTo()
    {
        Build();
        // The collector starts inactive, yet Fly must still show each coin, as the seen flags
        // check.
        collector.gameObject.SetActive(false);
        collector.Fly();
        bool[] seen = new bool[5];
        for (int frame = 0; frame < 120; frame++)
        {
            Engine.RunFrames(1);
            FlyingCoin[] coins = Coins();
            // Records, per pool index, whether that coin was active on any frame. This relies on
            // Coins returning the coins in the same order every frame.
            for (int i = 0; i < coins.Length; i++) seen[i] |= coins[i].gameObject.activeSelf;
        }

        Assert.All(seen, Assert.True);
        Assert.All(Coins(), c => Assert.False(c.gameObject.activeSelf));
        // Landed coins are hidden and left exactly at flyTo's position.
        Assert.All(Coins(), c => Assert.Equal(to.transform.position, c.transform.position));
        Assert.Empty(errors);
    }

    [Fact]
    public void DisablingHidesCoinsMidFlight()
    {
        Build();
        collector.Fly();
        Engine.Run(0.25f);
        Assert.All(Coins(), c => Assert.True(c.gameObject.activeSelf));

        collector.gameObject.SetActive(false);
        // This checks activeSelf rather than the hierarchy state, so disabling the collector must
        // deactivate each coin itself. A child under an inactive parent would otherwise still
        // report activeSelf as true.
        Assert.All(Coins(), c => Assert.False(c.gameObject.activeSelf));
        collector.gameObject.SetActive(true);
        // Re-enabling the collector must not resume the interrupted flight.
        Engine.Run(2f);

        Assert.All(Coins(), c => Assert.False(c.gameObject.activeSelf));
        Assert.Empty(errors);
    }
}
