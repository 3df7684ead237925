namespace Griffon
{
    //emetteur de particules 3D (seulement nomme par le delegate partEmitterModScenegraph)
    public class ParticleEmitter3D
    {
    }
}
