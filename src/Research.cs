namespace Research
{
}
