/// <summary>
/// Two market kinds, GooglePlay 0 and AmazonAppstore 1, so default(UniRateMarketType) is
/// GooglePlay.
/// </summary>
public enum UniRateMarketType
{
	GooglePlay = 0x0,
	AmazonAppstore = 0x1,
}
