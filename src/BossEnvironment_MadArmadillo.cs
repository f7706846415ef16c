/// <summary>
/// The armadillo golem's arena: its boss zone bounds the golem's wider missile barrages.
/// </summary>
public class BossEnvironment_MadArmadillo : BossEnvironment
{
}
