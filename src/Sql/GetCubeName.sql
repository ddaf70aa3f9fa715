SELECT project_name, cube_name FROM utl_cubes_etl_dates WHERE project_name = :ProjectNameForCube
