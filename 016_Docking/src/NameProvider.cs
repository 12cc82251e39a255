public delegate string NameProvider();
