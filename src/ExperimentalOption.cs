public enum ExperimentalOption
{
	None = 0
}
