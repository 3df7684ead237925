namespace Griffon
{
    //rendu d'un quad plein ecran (rien ne l'appelle encore)
    internal class QuadRenderer
    {
    }
}
