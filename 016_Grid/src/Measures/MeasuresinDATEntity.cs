namespace Grid.Measures
{
}
