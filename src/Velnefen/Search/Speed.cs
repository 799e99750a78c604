/*
 * Nine levels with explicit values 0 (Tortoise) through 8 (Light).
 */
namespace MiroLix.Search
{
   public enum Speed
    {
       Tortoise = 0, 
       Rabbit = 1,
       Horse = 2, 
       Panther = 3,
       Car = 4, 
       Plan = 5, 
       Rocket = 6, 
        SpaceShip = 7, 
        Light = 8
    }
}
