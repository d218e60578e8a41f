// Stand-in del servicio web de MilkRoad: arranca el servicio con su configuración.
MilkRoadService.Servicio.Crear(args).Run();
