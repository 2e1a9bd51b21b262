namespace MelbeMex.Transport.CE.Tests
{
}
