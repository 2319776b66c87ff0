namespace DaldaVel
{
}
